/*
 * Main-menu flow that starts a new game or continues a saved one. It hides the menu panels, loads
 * the loading scene additively with its own progress bar, and hands the target scene name to that
 * scene's ILoadingScene. It then unloads the menu scene. If the loading scene has no
 * ILoadingScene, the menu is restored and the loading scene is unloaded. _isLoading blocks
 * repeated starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using FixOS.Runtime;
using FixOS.Save;

namespace Load
{
    public class MainMenuController : MonoBehaviour
    {
        [SerializeField]
        List<GameObject> _otherPanel=new();
        [SerializeField]
        GameObject _loadPanel;
        [SerializeField]
        Slider _loadSlider;
        [SerializeField]
        TMP_Text _loadText;

        bool _isLoading;

        const string LOADING_SCENE_NAME="LoadingScene";

        public void StartGame(string sceneName)
        {
            BeginGame(sceneName,false);
        }

        public void ContinueGame(string sceneName)
        {
            // Continue is refused when no save exists; no scene loading starts.
            if(!GameSaveStorage.HasSave)
            {
                Debug.LogWarning("Сохранённой смены нет",this);
                return;
            }
            BeginGame(sceneName,true);
        }

        void BeginGame(string sceneName,bool continueGame)
        {
            if(_isLoading)return;

            // Both scenes are checked up front, so a missing game scene fails here in the menu
            // rather than later in the loading scene.
            if(!Application.CanStreamedLevelBeLoaded(LOADING_SCENE_NAME)
                || !Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogError(
                    "Добавьте LoadingScene и "+sceneName+" в список сцен сборки",this);
                return;
            }

            // The new-game or continue choice is stored on GameLaunchRequest before any scene
            // changes.
            GameLaunchRequest.ContinueSavedGame=continueGame;
            if(_loadPanel!=null)_loadPanel.SetActive(true);
            for(int i=0;i<_otherPanel.Count;i++)
            {
                if(_otherPanel[i]!=null)
                    _otherPanel[i].SetActive(false);
            }

            StartCoroutine(LoadLoadingScene(sceneName));
        }

        IEnumerator LoadLoadingScene(string sceneName)
        {
            // StartCoroutine runs this line synchronously, so the flag is set before BeginGame
            // returns.
            _isLoading=true;
            SetProgress(0f);

            AsyncOperation operation=SceneManager.LoadSceneAsync(
                LOADING_SCENE_NAME,LoadSceneMode.Additive);

            while(!operation.isDone)
            {
                // Same rescaling as in the loading scene: Unity reports progress up to 0.9 during
                // loading, so 0.9 maps to a full bar.
                float progress=Mathf.Clamp01(operation.progress/0.9f);
                SetProgress(progress);
                yield return null;
            }

            SetProgress(1f);

            Scene loadingScene=SceneManager.GetSceneByName(LOADING_SCENE_NAME);
            ILoadingScene loadingController=GetLoadingController(loadingScene);

            // Failure path: the flag is cleared and the panels are switched back so the menu can
            // be used again, then the loading scene is unloaded.
            if(loadingController==null)
            {
                Debug.LogError("В LoadingScene отсутствует ILoadingScene",this);
                _isLoading=false;
                if(_loadPanel!=null)_loadPanel.SetActive(false);
                foreach(GameObject panel in _otherPanel)
                {
                    if(panel!=null)panel.SetActive(true);
                }
                yield return SceneManager.UnloadSceneAsync(loadingScene);
                yield break;
            }

            // The loading scene is made active before the hand-off, so it is the active scene once
            // the menu unloads.
            SceneManager.SetActiveScene(loadingScene);
            loadingController.Load(sceneName);

            Scene menuScene=gameObject.scene;
            // The menu scene unloads itself after the hand-off; _isLoading is never reset on this
            // success path.
            yield return SceneManager.UnloadSceneAsync(menuScene);
        }

        ILoadingScene GetLoadingController(Scene scene)
        {
            foreach(GameObject root in scene.GetRootGameObjects())
            {
                foreach(MonoBehaviour behaviour in
                    root.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if(behaviour is ILoadingScene loadingScene)
                        return loadingScene;
                }
            }
            return null;
        }

        void SetProgress(float progress)
        {
            progress=Mathf.Clamp01(progress);

            if(_loadSlider!=null)_loadSlider.value=progress;
            if(_loadText!=null)
                _loadText.text=Mathf.RoundToInt(progress*100f)+"%";
        }

        public void ExitGame()
        {
            // Application.Quit has no effect in the editor; it works in built players.
            Application.Quit();
        }
    }
}
