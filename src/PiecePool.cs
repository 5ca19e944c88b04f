/// <summary>
/// Pool of PieceController components that uses the generic ObjectPool queue behaviour.
/// </summary>
public class PiecePool : ObjectPool<PieceController> 
{
}
