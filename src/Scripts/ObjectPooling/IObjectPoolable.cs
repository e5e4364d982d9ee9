/*
 * Hooks a pooled component gets before spawn, before recycle, and on pool culling.
 */
namespace LB_ObjectPooling
{
    public interface IObjectPoolable
    {
        void OnBeforeSpawn();
        void OnBeforeRecycle();
        void OnPoolCulled();
    }
}
