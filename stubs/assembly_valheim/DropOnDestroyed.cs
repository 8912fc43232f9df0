// Stand-in for the game's DropOnDestroyed: loot a breakable object drops when it breaks (told through its
// Destructible's m_onDestroyed): OnDestroyed rolls m_dropWhenDestroyed and drops it where the object stood.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
    public float m_spawnYOffset = 0.5f;

    private void Awake()
    {
        if (TryGetComponent(out Destructible destructible)) destructible.m_onDestroyed += OnDestroyed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroyed() => OnDestroyedWork();

    private void OnDestroyedWork()
    {
        List<GameObject> drops = m_dropWhenDestroyed.GetDropList();
        WorldDrops.Spawn(drops, transform.position + Vector3.up * m_spawnYOffset);
    }
}
