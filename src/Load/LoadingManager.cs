/*
 * Loading-screen driver that streams a game scene in additively and runs that scene's entry-point
 * initialization. Both phases share one progress bar: scene loading fills the first _progressValue
 * of it and initialization fills the rest. On success it makes the game scene active, starts the
 * game and unloads its own scene. If the scene has no entry point, the scene is unloaded again and
 * an error is shown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

namespace Load
{
    public class LoadingManager : MonoBehaviour,ILoadingScene
    {
        [SerializeField]
        [Range(0f,1f)]
        float _progressValue=0.4f;

        [SerializeField]
        Slider _progressBar;

        [SerializeField]
        TMP_Text _progressText;

        [SerializeField]
        TMP_Text _statusText;

        bool _isLoading;

        public void Load(string sceneName)
        {
            // Repeat calls are ignored while a load is running; the flag is cleared only on the
            // failure path.
            if(_isLoading)return;
            if(!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogError("Сцена не добавлена в сборку: "+sceneName,this);
                return;
            }

            StartCoroutine(LoadScene(sceneName));
        }

        IEnumerator LoadScene(string sceneName)
        {
            _isLoading=true;
            SetProgress(0f,"Loading...");

            AsyncOperation operation=SceneManager.LoadSceneAsync(sceneName,LoadSceneMode.Additive);

            while(!operation.isDone)
            {
                // Unity reports progress up to 0.9 while loading, so this is rescaled to 0..1.
                // Example: 0.45 becomes 0.5, which shows as 0.2 with the default 0.4 share.
                float loadProgress=Mathf.Clamp01(operation.progress/0.9f);
                SetProgress(loadProgress*_progressValue,"Загрузка сцены...");
                yield return null;
            }

            Scene targetScene=SceneManager.GetSceneByName(sceneName);
            IGameEntryPoint entryPoint=GetEntryPoint(targetScene);

            // On failure the game scene is unloaded, but this loading scene stays open and
            // displays the error.
            if(entryPoint==null)
            {
                _isLoading=false;
                SetProgress(0f,"В игровой сцене отсутствует IGameEntryPoint");
                Debug.LogError("В сцене "+sceneName+" отсутствует IGameEntryPoint",this);
                yield return SceneManager.UnloadSceneAsync(targetScene);
                yield break;
            }

            float initializationPart=1f-_progressValue;

            yield return entryPoint.Initialize((progress,message)=>
            {
                // Example with the default 0.4: initialization progress 0.5 gives 0.4 + 0.5 × 0.6
                // = 0.7.
                float totalProgress=_progressValue+progress*initializationPart;
                SetProgress(totalProgress,message);
            });

            SetProgress(1f,"Готово");
            // Waits one frame so the 100% state is drawn before the game starts.
            yield return null;

            // The game scene becomes active before StartGame, so objects created from then on
            // belong to it and not to the loading scene.
            SceneManager.SetActiveScene(targetScene);
            entryPoint.StartGame();

            Scene loadingScene=gameObject.scene;
            // This coroutine's own scene is unloaded last, after control has passed to the game.
            yield return SceneManager.UnloadSceneAsync(loadingScene);
        }

        IGameEntryPoint GetEntryPoint(Scene scene)
        {
            foreach(GameObject root in scene.GetRootGameObjects())
            {
                // Includes inactive objects. The first match found in root order is returned, so a
                // scene with several entry points uses only one of them.
                foreach(MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if(behaviour is IGameEntryPoint entryPoint)
                        return entryPoint;
                }
            }

            return null;
        }

        void SetProgress(float progress,string message)
        {
            progress=Mathf.Clamp01(progress);

            if(_progressBar!=null)
                _progressBar.value=progress;

            // Percentage text is rounded, so 0.625 shows as 63%.
            if(_progressText!=null)
                _progressText.text=Mathf.RoundToInt(progress*100f)+"%";

            if(_statusText!=null)
                _statusText.text=message;
        }
    }
}
