/*
 * Loads a scene given its name.
 */
namespace Load
{
    public interface ILoadingScene
    {
        void Load(string sceneName);
    }
}
