using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base pool that pre-instantiates disabled copies of prefab, which must carry an
/// IPoolObject&lt;T&gt;.
/// </summary>
public abstract class ObjectPool<T> : MonoBehaviour where T : Component
{
    [SerializeField] protected Queue<T> pool = new Queue<T>();            // Pool generica, responsavel por reinicar o GameObject instanciado
    [SerializeField] protected T prefab = default;             
    [SerializeField] protected bool initializePoolOnAwake = default;  // opção para inicializar no awake, ou mais tarde no Start do jogo.
    [SerializeField] protected int poolSize = 1;                      // Tamanho da pool (n instanciar no insepctor)

    protected bool isInitialized = false;

    virtual protected void Awake()
    {
        // verifica se o objeto tem o script correto. Caso não tenha, lança excessão para corrigir o código.
        if (!prefab.TryGetComponent<IPoolObject<T>>(out _)) throw new System.Exception("No IPoolObject<" + typeof(T) + "> assigned to prefab!");

        if (initializePoolOnAwake) InitPool();
    }
    /// <summary>
    /// Sets the size only for the next initialisation; an initialised pool ignores this call.
    /// </summary>
    public virtual void InitPool(int poolSize)
    {
        this.poolSize = poolSize;
        InitPool();
    }

    virtual protected void InitPool()
    {
        if (isInitialized){ return; }
        isInitialized = true;
        
        for (int i = 0; i < poolSize; i++)
        {
            // instancia o gameObject requerido
            T obj = Instantiate<T>(prefab, this.transform.position, Quaternion.identity, this.transform);

            // reinicia a pool dele
            IPoolObject<T> poolObject = obj.GetComponent<IPoolObject<T>>();
            poolObject.PoolRef = this;
            poolObject.OnObjectPooled();

            // desativa e enfileira na pool
            obj.gameObject.SetActive(false);
            pool.Enqueue(obj);
        }
    }
    public T GetObjectFromPool() 
    { 
        // Se a pool estiver vazia, inicializa novos objetos. Pool vazia significa que todos os objetos foram destruidos ou estão sendo usados.
        if (pool.Count == 0) { isInitialized = false; InitPool(); }

        T obj = pool.Dequeue();                                // retira da fila de objetos
        IPoolObject<T> poolObject = obj.GetComponent<IPoolObject<T>>();
        obj.gameObject.SetActive(true);          // ativa o gameobject
        poolObject.OnObjectDePooled();

        return obj;
    }
    public void ReturnObjectToPool(T obj) 
    { 
        obj.gameObject.SetActive(false);         // desativa o gaemobject e retorna para a fila
        obj.GetComponent<IPoolObject<T>>().OnObjectPooled();
        pool.Enqueue(obj);
    }
}
