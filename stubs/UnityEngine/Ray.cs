// Stand-in for Unity's Ray: an origin and a normalised direction.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 directionValue;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            directionValue = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction
        {
            get => directionValue;
            set => directionValue = value.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + directionValue * distance;

        public override string ToString() => "Origin: " + origin + ", Dir: " + directionValue;
    }
}
