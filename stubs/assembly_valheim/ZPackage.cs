// Stand-in for the game's ZPackage: a byte buffer that really packs values and reads them back in the same order.
// It is what routed calls carry, what a ZDO is sent as, and what a character or a chest saves into.
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// A writer and a reader share one MemoryStream and its single position, so after writing, a caller
/// must rewind with SetPos(0) or build a new package from GetArray before reading. Byte arrays and
/// nested packages carry an Int32 length prefix, and ReadExactly checks that length against the
/// bytes left. GetPos, Size, SetPos and GetArray flush the writer first.
/// </summary>
public class ZPackage
{
    private MemoryStream m_stream = new MemoryStream();
    private BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream, Encoding.UTF8, true);
        m_reader = new BinaryReader(m_stream, Encoding.UTF8, true);
    }

    public ZPackage(byte[] data) : this()
    {
        Load(data);
    }

    // Replaces the content with these bytes and rewinds to the start.
    public void Load(byte[] data)
    {
        Clear();
        if (data != null) m_writer.Write(data);
        m_stream.Position = 0;
    }

    public void Clear()
    {
        m_writer.Flush();
        m_stream.SetLength(0);
        m_stream.Position = 0;
    }

    public void Write(ZPackage pkg)
    {
        byte[] bytes = pkg.GetArray();
        m_writer.Write(bytes.Length);
        m_writer.Write(bytes);
    }

    public void Write(byte[] array)
    {
        m_writer.Write(array.Length);
        m_writer.Write(array);
    }

    public void Write(byte data) => m_writer.Write(data);
    public void Write(bool data) => m_writer.Write(data);
    public void Write(int data) => m_writer.Write(data);
    public void Write(uint data) => m_writer.Write(data);
    public void Write(long data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(double data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data ?? "");

    public void Write(ZDOID id)
    {
        m_writer.Write(id.UserID);
        m_writer.Write(id.ID);
    }

    public void Write(Vector3 v3)
    {
        m_writer.Write(v3.x);
        m_writer.Write(v3.y);
        m_writer.Write(v3.z);
    }

    public void Write(Quaternion q)
    {
        m_writer.Write(q.x);
        m_writer.Write(q.y);
        m_writer.Write(q.z);
        m_writer.Write(q.w);
    }

    public ZPackage ReadPackage()
    {
        int length = m_reader.ReadInt32();
        return new ZPackage(ReadExactly(length));
    }

    public byte[] ReadByteArray()
    {
        int length = m_reader.ReadInt32();
        return ReadExactly(length);
    }

    public byte ReadByte() => m_reader.ReadByte();
    public bool ReadBool() => m_reader.ReadBoolean();
    public int ReadInt() => m_reader.ReadInt32();
    public uint ReadUInt() => m_reader.ReadUInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public double ReadDouble() => m_reader.ReadDouble();
    public string ReadString() => m_reader.ReadString();

    public ZDOID ReadZDOID()
    {
        long user = m_reader.ReadInt64();
        uint id = m_reader.ReadUInt32();
        return new ZDOID(user, id);
    }

    public Vector3 ReadVector3()
    {
        float x = m_reader.ReadSingle();
        float y = m_reader.ReadSingle();
        float z = m_reader.ReadSingle();
        return new Vector3(x, y, z);
    }

    public Quaternion ReadQuaternion()
    {
        float x = m_reader.ReadSingle();
        float y = m_reader.ReadSingle();
        float z = m_reader.ReadSingle();
        float w = m_reader.ReadSingle();
        return new Quaternion(x, y, z, w);
    }

    // A length that runs past the end is a broken package, not a short read.
    private byte[] ReadExactly(int length)
    {
        if (length < 0 || length > m_stream.Length - m_stream.Position)
            throw new EndOfStreamException("ZPackage: " + length + " bytes asked, " + (m_stream.Length - m_stream.Position) + " left");
        return m_reader.ReadBytes(length);
    }

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }

    public void SetPos(int pos)
    {
        m_writer.Flush();
        m_stream.Position = pos;
    }

    public int GetPos()
    {
        m_writer.Flush();
        return (int)m_stream.Position;
    }

    public int Size()
    {
        m_writer.Flush();
        return (int)m_stream.Length;
    }
}
