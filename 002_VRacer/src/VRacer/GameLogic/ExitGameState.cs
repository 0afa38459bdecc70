/*
 * Quits the application when enabled: it stops the music, waits one second and calls
 * Application.Quit. If a handler is registered in the static onWillQuit, that handler receives
 * DoQuit and decides when the quit sequence starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using VRacer.DataModel;
using System;

namespace VRacer.GameLogic
{
    public class ExitGameState : MonoBehaviour
    {
        public static Action<Action> onWillQuit;

        void OnEnable()
        {
            if (onWillQuit != null)
            {
                onWillQuit.Invoke(DoQuit);
            }
            else
            {
                DoQuit();
            }
        }

        void DoQuit()
        {
            StartCoroutine(Quit());
        }

        IEnumerator Quit()
        {
            Debug.Log("Exiting Game");
            JServices.Get<IMusicManager>().StopMusic();

            yield return new WaitForSeconds(1.0f);

            Application.Quit();
        }
    }
}
