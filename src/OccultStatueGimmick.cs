/*
 * Ascent gimmick titled Ascent 13 that gathers reported respawn chests and deactivates them
 * together 45 seconds after a batch starts. When the plugin's ascent13Disabler setting is on,
 * nothing is queued. The first report while the queue is null creates it and starts one coroutine
 * on Plugin.Instance. Later reports join that batch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PEAK_AIO;
public class OccultStatueGimmick : AscentGimmick
{
    private readonly object despawnQueue_lockObj = new object();
    /// <summary>
    /// A null value means no coroutine is pending.
    /// </summary>
    private List<Spawner> despawnQueue = null;

    public override string GetTitle()
    {
        return "Ascent 13";
    }

    public override string GetDescription()
    {
        return "No more Revive Statues.";
    }

    public override void RespawnChestExisted(Spawner chest)
    {
        if(Plugin.ascent13Disabler.Value)
        {
            return;
        }

        lock(despawnQueue_lockObj)
        {
            if(despawnQueue == null)
            {
                despawnQueue = new List<Spawner>();
                Plugin.Instance.StartCoroutine(DespawnStatuesDelayed());
            }

            despawnQueue.Add(chest);
        }
    }

    // Despawn after 45 seconds.
    private IEnumerator DespawnStatuesDelayed()
    {
        yield return new WaitForSeconds(45);

        lock (despawnQueue_lockObj)
        {
            if (despawnQueue != null)
            {
                foreach (Spawner chest in despawnQueue)
                {
                    chest.gameObject.SetActive(false);
                }

                // Clearing to null lets the next report start a fresh batch and coroutine.
                despawnQueue = null;
            }
        }
    }
}
