/*
 * Contract for coroutines the manager waits on to show and hide.
 */
using System.Collections;
using UnityEngine;

namespace GameTools
{
	public abstract class LoadingScreenBase : MonoBehaviour
    {
        public abstract IEnumerator StartShow();
        public abstract IEnumerator StartHide();
    }
}
