/*
 * Pairs a coroutine enumerator with an optional completion action for ResourceLoadManager's queue.
 */
using UnityEngine;
using System.Collections;
using System;


public class LoadParam
{
    IEnumerator enumerator_;
    Action complete_ = new Action(() =>{  });

    public LoadParam (IEnumerator in_enumerator, Action in_complete = null)
    {
        enumerator_ = in_enumerator;
        // Overwrites the empty default, so complete is null when the caller passes no action.
        complete_ = in_complete;
    }

    public IEnumerator enumerator
    {
        get
        {
            return enumerator_;
        }
    }

    public Action complete
    {
        get
        {
            return complete_;
        }
    }
}
