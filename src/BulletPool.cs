/// <summary>
/// Pool of BulletController components that uses the generic ObjectPool queue behaviour.
/// </summary>
public class BulletPool : ObjectPool<BulletController> 
{
}
