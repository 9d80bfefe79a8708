// Stand-in for iTween, the tweening plug-in: MoveTo moves an object in a straight line at a speed,
// frame by frame, then sends its oncomplete message. A plain replacement written from its callers
// in src/.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    Hashtable args;
    float waited;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        for (int i = 0; i < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    /// <summary>Moves target to x, y, z at "speed" units a second after "delay" seconds, then
    /// sends "oncomplete" with "oncompleteparams" to "oncompletetarget".</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        target.AddComponent<iTween>().args = args;
    }

    void Update()
    {
        waited += Time.deltaTime;
        if (waited < Convert.ToSingle(args["delay"]))
        {
            return;
        }
        Vector3 to = new Vector3(Convert.ToSingle(args["x"]), Convert.ToSingle(args["y"]), Convert.ToSingle(args["z"]));
        Vector3 way = to - transform.position;
        float step = Convert.ToSingle(args["speed"]) * Time.deltaTime;
        if (way.magnitude > step)
        {
            transform.position = transform.position + way * (step / way.magnitude);
            return;
        }
        transform.position = to;
        Destroy(this);
        ((GameObject)args["oncompletetarget"]).SendMessage((string)args["oncomplete"], args["oncompleteparams"]);
    }
}
