/// <summary>
/// Pool of EnemyHealth components that uses the generic ObjectPool queue behaviour.
/// </summary>
public class EnemyPool : ObjectPool<EnemyHealth> 
{
}
