/*
 * Game-scene entry point that runs a configured list of initializer components one after another.
 * It then turns on the gameplay root and notifies the initializers that listen for game start.
 * Initialize is a coroutine that maps each initializer's own 0 to 1 progress onto a weighted share
 * of one overall bar. StartGame refuses to run until Initialize has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Load
{
    public class GameController : MonoBehaviour, IGameEntryPoint
    {
        [Header("Initializers")]
        [SerializeField]
        MonoBehaviour[] initializerComponents;

        [Header("Gameplay")]
        [SerializeField]
        GameObject gameplayRoot;

        readonly List<IGameInitializer> initializers=new List<IGameInitializer>();
        bool initialized;

        void Awake()
        {
            // Gameplay stays hidden until StartGame, so nothing under it runs during loading.
            if(gameplayRoot!=null)gameplayRoot.SetActive(false);
            BuildInitializerList();
        }

        void BuildInitializerList()
        {
            initializers.Clear();
            if(initializerComponents==null)
                return;

            foreach(MonoBehaviour component in initializerComponents)
            {
                if(component==null)continue;
                // Components that do not implement the interface are logged and left out rather
                // than failing the whole list.
                if(component is IGameInitializer initializer)initializers.Add(initializer);
                else Debug.LogError(component.name+" не реализует IGameInitializer",component);
            }
        }

        public IEnumerator Initialize(System.Action<float,string> onProgress)
        {
            initialized=false;
            // The list is rebuilt here as well as in Awake, so a repeated Initialize starts from
            // the serialized components.
            BuildInitializerList();

            // With no initializers, the controller counts as initialized right away and reports
            // full progress.
            if(initializers.Count==0)
            {
                initialized=true;
                onProgress?.Invoke(1f,"Готово");
                yield break;
            }

            float totalWeight=0f;
            foreach(var initializer in initializers)
                totalWeight+=Mathf.Max(initializer.LoadingWeight,0.01f);

            float completedWeight=0f;

            foreach(IGameInitializer initializer in initializers)
            {
                float currentWeight=Mathf.Max(initializer.LoadingWeight,0.01f);
                float startProgress=completedWeight/totalWeight;
                // Example: weights 1 and 3 give a total of 4. The second initializer starts at
                // 0.25 and spans 0.75, so a local 0.5 reports 0.625.
                float initializerPart=currentWeight/totalWeight;
                string title=initializer.LoadingTitle;

                onProgress?.Invoke(startProgress,title);

                // Yielding the initializer's enumerator runs it to completion as a nested
                // coroutine before the next initializer starts.
                yield return initializer.Initialize(localProgress=>
                {
                    localProgress=Mathf.Clamp01(localProgress);
                    float progress=startProgress+localProgress*initializerPart;
                    onProgress?.Invoke(progress,title);
                });

                completedWeight+=currentWeight;
                // Reports the exact end of this slice even if the initializer never reported 1
                // itself.
                onProgress?.Invoke(completedWeight/totalWeight,title);
            }

            initialized=true;
            onProgress?.Invoke(1f,"Готово");
        }

        public void StartGame()
        {
            if(!initialized)
            {
                Debug.LogError("Попытка запуска игры до завершения инициализации");
                return;
            }

            if(gameplayRoot!=null)gameplayRoot.SetActive(true);

            foreach(IGameInitializer initializer in initializers)
            {
                // Initializers are notified in list order; only those that also implement
                // IGameStartListener receive the call.
                if(initializer is IGameStartListener listener)listener.OnGameStarted();
            }

            Debug.Log("Game started");
        }
    }
}
