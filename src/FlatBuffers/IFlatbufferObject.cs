/*
 * Defines how FlatBuffers objects bind to a ByteBuffer at a position, plus a struct pairing that
 * position with its buffer.
 */
namespace FlatBuffers
{
  public interface IFlatbufferObject
  {
    void __init(int _i, ByteBuffer _bb);
    ByteBuffer ByteBuffer { get; }
  }

  public struct Struct
  {
    public int bb_pos;
    public ByteBuffer bb;
  }
}
