/*
 * One loading step with a title, a weight and a coroutine reporting float progress.
 */
using System.Collections;

namespace Load
{
    public interface IGameInitializer
    {
        string LoadingTitle { get; }
        float LoadingWeight { get; }
        IEnumerator Initialize(System.Action<float> onProgress);
    }
}
