/*
 * Callback contract that receives a finished result, limited to types implementing Result.
 */
using UnityEngine;

namespace Com.Google.Android.Gms.Common.Api
{
    public interface ResultCallback<R> where R : Result
    {
        void onResult(R arg0);
    }
}
