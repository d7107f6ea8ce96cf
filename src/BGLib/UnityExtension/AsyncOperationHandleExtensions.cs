using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace BGLib.UnityExtension
{
    public static class AsyncOperationHandleExtensions
    {
        /// <summary>
        /// The handle's task, so that the result of an Addressables call can be awaited.
        /// </summary>
        public static Task<T> GetAwaiter<T>(this AsyncOperationHandle<T> handle) => handle.Task;
    }
}
