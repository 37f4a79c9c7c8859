/*
 * When the room's map settings enable the randomiser, replaces PropSpawner.ExecuteImmediately: the
 * spawner is cleared, then props are placed either from batches of 256 raycasts run as Unity jobs
 * or one at a time through the spawner's private TryToSpawn. Batching is used when the spawner
 * places by raycast and PropGrouper's early pass is not running. Both paths share the same chance
 * gate, target count, attempt cap, decor pass and post-spawn behaviour handling, and reach private
 * members by reflection. Ray origins and directions depend on the spawner's shape: sphere, line or
 * flat area.
 */
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Collections;
using UnityEngine;
using static PEAK_AIO.TerrainGeneration.GenerationPatches;

namespace PEAK_AIO.TerrainGeneration
{
    internal class PropSpawnerPatches
    {
        [HarmonyPatch(typeof(PropSpawner), "ExecuteImmediately")]
        static class ExecuteImmediatelyPatch
        {
            [HarmonyPrefix]
            static bool Prefix(PropSpawner __instance)
            {
                // Returning true here runs the original method unchanged.
                if (Plugin.Instance.roomMapSettings == null || !Plugin.Instance.roomMapSettings.enableRandomiser)
                    return true;

                // Clear all immediate steps as normal
                __instance.Clear();
                // CanBatch picks the path; either way the original is skipped afterwards.
                if (CanBatch(__instance))
                {
                    SpawnNewBatched(__instance);
                }
                else
                {
                    SpawnNewStrict(__instance);
                }

                return false; // skip original
            }

            /// <summary>
            /// Spawns props from batched raycast hits; returns false only when the chance gate
            /// skips the spawner.
            /// </summary>
            static bool SpawnNewBatched(PropSpawner spawner)
            {
                // A chance of 0.999 or more always uses the spawner; otherwise, e.g. with 0.3, a
                // random value above 0.3 skips it, about 70% of the time.
                if (spawner.chanceToUseSpawner < 0.999f && UnityEngine.Random.value > spawner.chanceToUseSpawner)
                    return false;

                // Pushes pending transform changes into the physics scene so the raycasts hit
                // up-to-date colliders.
                Physics.SyncTransforms();

                // Decide how many props to spawn.
                int targetSpawnCount = spawner.nrOfSpawns;
                if (spawner.randomSpawns)
                {
                    // Random.Range with ints excludes its maximum: minSpawnCount 2 and nrOfSpawns
                    // 5 give 2, 3 or 4, never 5.
                    targetSpawnCount = UnityEngine.Random.Range(spawner.minSpawnCount, spawner.nrOfSpawns);
                }

                // Centralized over-attempt calculation
                int maxAttemptsBase = 5000;
                // The cap is 1500 tries per prop, at least 5000 and at most 50000: a target of 2
                // gives 5000, 10 gives 15000, and 40 would give 60000, cut to 50000.
                int maxAttempts = Mathf.Min(Mathf.Max(maxAttemptsBase, 1500 * targetSpawnCount), 50000);

                int spawnedCount = 0;
                int attempts = 0;
                // Each batch that spawns nothing counts as one missing prop, so the loop ends once
                // spawned props plus empty batches reach the target.
                int failedBatches = 0;

                int batchSize = 256;
                LayerMask layerMask = HelperFunctions.GetMask(spawner.layerType);

                var queryParams = QueryParameters.Default;
                queryParams.layerMask = layerMask.value;
                queryParams.hitTriggers = QueryTriggerInteraction.Ignore;

                // TempJob arrays for the job system, disposed after the loop. Only the area
                // builder fills placements, so for sphere and line spawners every placement stays
                // zero.
                NativeArray<RaycastHit> results = new NativeArray<RaycastHit>(batchSize, Allocator.TempJob);
                NativeArray<RaycastCommand> commands = new NativeArray<RaycastCommand>(batchSize, Allocator.TempJob);
                Vector2[] placements = new Vector2[batchSize];

                // Private methods are found by name; if AllConstraintsPass is missing, no hit
                // passes and nothing spawns.
                MethodInfo allConstraintsPassMethod = AccessTools.Method(typeof(PropSpawner), "AllConstraintsPass");
                MethodInfo spawnMethod = AccessTools.Method(typeof(PropSpawner), "Spawn");

                // Safe access to AllSpawnData
                object allSpawnDataObj = null;
                // AllSpawnData is tried as a field, then as a property; a value that is not an
                // IDictionary leaves the dictionary null and spawn data unrecorded.
                var allSpawnDataField = AccessTools.Field(typeof(PropSpawner), "AllSpawnData");
                allSpawnDataObj = allSpawnDataField?.GetValue(spawner);
                if (allSpawnDataObj == null)
                {
                    var allSpawnDataProp = AccessTools.Property(typeof(PropSpawner), "AllSpawnData");
                    allSpawnDataObj = allSpawnDataProp?.GetValue(spawner);
                }
                IDictionary allSpawnDataDict = allSpawnDataObj as IDictionary;

                // Safe invocation of SpawnDecor
                MethodInfo spawnDecorMethod = AccessTools.Method(typeof(PropSpawner), "SpawnDecor");

                // Each pass uses one full batch, so attempts rise by 256: with a cap of 5000 at
                // most 20 batches run, since 19 batches make 4864, still below the cap, and 20
                // make 5120.
                while (spawnedCount + failedBatches < targetSpawnCount && attempts < maxAttempts)
                {
                    PrepareRaycastCommands(spawner, commands, queryParams, placements);
                    // Runs the batch with at least 4 commands per job and blocks until every
                    // result is ready.
                    RaycastCommand.ScheduleBatch(commands, results, 4).Complete();
       

                    attempts += batchSize;
                    int spawnedInBatch = 0;
                    for (int i = 0; i < batchSize; i++)
                    {
                        // Once the target is met, the rest of the batch's hits are dropped.
                        if (spawnedCount >= targetSpawnCount)
                            break;

                        RaycastHit hit = results[i];
                        // A ray that hit nothing has no transform and is skipped.
                        if (!hit.transform)
                            continue;

                        PropSpawner.SpawnData spawnData = new PropSpawner.SpawnData
                        {
                            pos = hit.point,
                            normal = hit.normal,
                            rayDir = commands[i].direction,
                            hit = hit,
                            spawnerTransform = spawner.transform,
                            placement = placements[i]
                        };

                        bool constraintsPass = false;
                        if (allConstraintsPassMethod != null)
                        {
                            // AllConstraintsPass is invoked as a static method with the spawner's
                            // constraints and this hit's data.
                            constraintsPass = (bool)allConstraintsPassMethod.Invoke(null, new object[] { spawner.constraints, spawnData });
                        }

                        if (constraintsPass)
                        {
                            // spawnCount holds this prop's index, the number spawned before it.
                            spawnData.spawnCount = spawnedCount;
                            // A missing Spawn method or a null return leaves the count unchanged.
                            GameObject spawnedProp = (GameObject)spawnMethod?.Invoke(spawner, new object[] { spawnData });
                            if (spawnedProp != null)
                            {
                                if (allSpawnDataDict != null)
                                {
                                    // Records the spawn data keyed by the new prop.
                                    allSpawnDataDict[spawnedProp] = spawnData;
                                }
                                spawnedCount++;
                                spawnedInBatch++;
                                if (spawner.syncTransforms)
                                {
                                    // With syncTransforms set, each new prop is synced into
                                    // physics at once so later physics queries see it.
                                    Physics.SyncTransforms();
                                }
                            }
                        }
                    }

                    if (spawnedInBatch == 0)
                    {
                        failedBatches++;
                    }
                }

                // Dispose native arrays
                commands.Dispose();
                results.Dispose();

                // currentSpawns takes the child count of the spawner's transform, counting every
                // child there, not only props from this call.
                spawner.currentSpawns = spawner.transform.childCount;

                // Run SpawnDecor to completion
                if (spawnDecorMethod != null)
                {
                    // Only an IEnumerable result is stepped through; the loop body is empty
                    // because advancing the sequence runs it to completion within this call.
                    var result = spawnDecorMethod.Invoke(spawner, null);
                    if (result is IEnumerable decorSpawns)
                    {
                        foreach (object decor in decorSpawns) { }
                    }
                }

                // Safe add to _deferredSteps
                var deferredField = AccessTools.Field(typeof(PropSpawner), "_deferredSteps");
                // _deferredSteps is read by reflection and Add is looked up on its runtime type;
                // if either is missing, deferred behaviours are built but not stored.
                object deferredSteps = deferredField?.GetValue(spawner);
                var addMethod = deferredSteps?.GetType().GetMethod("Add");

                // Muted behaviours are skipped; those timed BeforeAutoNavMeshBake are queued as
                // deferred steps, and every other one runs now on the spawned props.
                foreach (var behavior in spawner.postSpawnBehaviors)
                {
                    if (!behavior.mute)
                    {
                        if (behavior.DeferredTiming != DeferredStepTiming.BeforeAutoNavMeshBake)
                        {
                            behavior.RunBehavior(spawner.SpawnedProps);
                        }
                        else
                        {
                            IDeferredStep step = behavior.ConstructDeferred(spawner);
                            addMethod?.Invoke(deferredSteps, new object[] { step });
                        }
                    }
                }

                // Reaching here returns true even when fewer props than the target were placed.
                return true;
            }

            static bool CanBatch(PropSpawner spawner)
            {
                // Batching needs raycast placement, and PropGrouper's early pass forces the strict
                // path.
                return spawner.raycastPosition && !PropGrouperPatches.runningEarly;
            }
            public static void PrepareRaycastCommands(PropSpawner spawner, NativeArray<RaycastCommand> commands, QueryParameters queryParams, Vector2[] placements)
            {
                // The sphere and line subtypes are tested before falling back to the flat-area
                // builder.
                if (spawner is PropSpawner_Sphere sphere)
                    BuildRaycastCommands_Sphere(sphere, commands, queryParams, placements);
                else if (spawner is PropSpawner_Line line)
                    BuildRaycastCommands_Line(line, commands, queryParams, placements);
                else
                    BuildRaycastCommands(spawner, commands, queryParams, placements);
            }
            public static void BuildRaycastCommands_Sphere(PropSpawner_Sphere spawner, NativeArray<RaycastCommand> commands, QueryParameters queryParams, Vector2[] placements)
            {
                for (int i = 0; i < commands.Length; i++)
                {
                    // Every ray starts at the spawner's centre, points in a uniformly random
                    // direction and reaches at most rayLength; placements are not written.
                    Vector3 direction = UnityEngine.Random.onUnitSphere.normalized;

                    commands[i] = new RaycastCommand(
                        spawner.transform.position,
                        direction,
                        queryParams,
                        spawner.rayLength
                    );
                }
            }
            public static void BuildRaycastCommands_Line(PropSpawner_Line spawner, NativeArray<RaycastCommand> commands, QueryParameters queryParams, Vector2[] placements)
            {
                for (int i = 0; i < commands.Length; i++)
                {
                    // The ray's centre moves along the spawner's up axis by up to half of height
                    // each way: height 4 and a random 0.75 give +1.
                    Vector3 center = spawner.transform.position + spawner.transform.up * Mathf.Lerp(-0.5f, 0.5f, UnityEngine.Random.value) * spawner.height;
                    // A random direction is flattened into the plane across up and normalised,
                    // then each axis gets a wiggle within plus or minus RayWiggle, so the final
                    // vector need not be unit length.
                    Vector3 direction = Vector3.ProjectOnPlane(
                        UnityEngine.Random.onUnitSphere, spawner.transform.up
                    ).normalized + new Vector3(UnityEngine.Random.Range(-spawner.RayWiggle, spawner.RayWiggle), UnityEngine.Random.Range(-spawner.RayWiggle, spawner.RayWiggle), UnityEngine.Random.Range(-spawner.RayWiggle, spawner.RayWiggle));
                    // castSign is +1 with probability castDirectionBias, e.g. 0.8 casts outward
                    // 80% of the time; -1 sends the end point to the opposite side of the centre.
                    float castSign = UnityEngine.Random.Range(0.0f, 1f) <= spawner.castDirectionBias ? 1 : -1;
                    Vector3 from = center + direction * spawner.coreWidth;
                    Vector3 to = center + direction * spawner.rayLength * castSign;
                    // The ray starts coreWidth out and its length is the distance between the
                    // points: for a unit direction, coreWidth 1 and rayLength 5, a +1 cast is 4
                    // long and a -1 cast is 6 long.
                    float maxDistance = Vector3.Distance(from, to);

                    commands[i] = new RaycastCommand(
                        from,
                        to - from,
                        queryParams,
                        maxDistance  // max distance to keep it fast
                    );
                }
            }
            public static void BuildRaycastCommands(PropSpawner spawner, NativeArray<RaycastCommand> commands, QueryParameters queryParams, Vector2[] placements)
            {
                // Each ray starts rayNearCutoff ahead of its spot on the area, so nothing nearer
                // is hit.
                Vector3 nearCutoff = spawner.transform.forward * spawner.rayNearCutoff;
                for (int i = 0; i < commands.Length; i++)
                {
                    Vector3 position = spawner.transform.position;

                    // The random point is kept in placements so the spawn data for hit i carries
                    // the placement of ray i.
                    Vector2 placement = new Vector2(UnityEngine.Random.value, UnityEngine.Random.value);
                    placements[i] = placement;
                    // The point maps to half of area each way along the right and up axes: area
                    // (10, 4) and placement (0.25, 0.5) give 2.5 to the left and 0 up.
                    Vector3 spot = position
                                + spawner.transform.right
                                  * Mathf.Lerp(
                                        -spawner.area.x * 0.5f,
                                        spawner.area.x * 0.5f,
                                        placement.x
                                    )
                                + spawner.transform.up
                                  * Mathf.Lerp(
                                        -spawner.area.y * 0.5f,
                                        spawner.area.y * 0.5f,
                                        placement.y
                                    );
                    

                    // Rays run along forward turned by rayDirectionOffset, shortened by the
                    // cutoff, so with no offset each ray still ends rayLength in front of its
                    // spot.
                    commands[i] = new RaycastCommand(
                        spot + nearCutoff,
                        (spawner.transform.forward + spawner.rayDirectionOffset).normalized,
                        queryParams,
                        spawner.rayLength - spawner.rayNearCutoff  // max distance to keep it fast
                    );
                }
            }
        }

        // One-at-a-time spawning for spawners that cannot be batched
        static bool SpawnNewStrict(PropSpawner spawner)
        {
            // Same chance gate as the batched path; false is returned only when the spawner is
            // skipped.
            if (spawner.chanceToUseSpawner < 0.999f && UnityEngine.Random.value > spawner.chanceToUseSpawner)
                return false;

            Physics.SyncTransforms();

            int targetSpawnCount = spawner.nrOfSpawns;
            if (spawner.randomSpawns)
            {
                targetSpawnCount = UnityEngine.Random.Range(spawner.minSpawnCount, spawner.nrOfSpawns);
            }

            int maxAttemptsBase = 5000;
            // Same attempt cap as the batched path, but here each TryToSpawn call is one attempt.
            int maxAttempts = Mathf.Min(Mathf.Max(maxAttemptsBase, 1500 * targetSpawnCount), 50000);

            int spawnedCount = 0;
            int attempts = 0;
            // failedSpawns reaches 1 at most, since the first failed streak ends the outer loop.
            int failedSpawns = 0;

            MethodInfo tryToSpawnMethod = AccessTools.Method(typeof(PropSpawner), "TryToSpawn");
            MethodInfo spawnDecorMethod = AccessTools.Method(typeof(PropSpawner), "SpawnDecor");

            while (spawnedCount + failedSpawns < targetSpawnCount && attempts < maxAttempts)
            {
                int failedInRow = 0;
                // Retries until one prop spawns, this streak reaches 1500 tries, or the total cap
                // is hit; TryToSpawn gets the spawned count as the new prop's index.
                while (failedInRow < 1500 && attempts < maxAttempts)
                {
                    attempts++;
                    failedInRow++;

                    bool spawned = false;
                    if (tryToSpawnMethod != null)
                    {
                        // If TryToSpawn is missing, no try succeeds, so the first streak reaches
                        // 1500 and spawning stops.
                        spawned = (bool)tryToSpawnMethod.Invoke(spawner, new object[] { spawnedCount });
                    }

                    if (spawned)
                    {
                        spawnedCount++;
                        // Transforms are synced after a success only when syncTransforms is set;
                        // either way the streak ends.
                        if (!spawner.syncTransforms)
                            break;

                        Physics.SyncTransforms();
                        break;
                    }
                }
                // A streak that counted 1500 tries records one failed spawn and ends spawning for
                // this spawner, so no later props are tried.
                if (failedInRow == 1500)
                {
                    failedSpawns++;
                    break;
                }
            }

            // attempts counts every try across all streaks; the cap warning takes precedence over
            // the streak warning.
            if (attempts == maxAttempts)
            {
                Debug.LogWarning($"{spawner.gameObject.name} failed to spawn all {targetSpawnCount} props after {maxAttempts} tries!!", spawner.gameObject);
            }
            else if (failedSpawns > 0)
            {
                Debug.LogWarning($"{spawner.gameObject.name} failed to spawn {failedSpawns} props due to failing too many times in a row.", spawner.gameObject);
            }

            // From here on the steps match the batched path: child count, decor pass, then running
            // or deferring each unmuted post-spawn behaviour.
            spawner.currentSpawns = spawner.transform.childCount;

            if (spawnDecorMethod != null)
            {
                var result = spawnDecorMethod.Invoke(spawner, null);
                if (result is IEnumerable decorSpawns)
                {
                    foreach (object decor in decorSpawns) { }
                }
            }

            var deferredField = AccessTools.Field(typeof(PropSpawner), "_deferredSteps");
            // If the field or its Add method is missing, deferred behaviours are built but not
            // stored.
            object deferredSteps = deferredField?.GetValue(spawner);
            var addMethod = deferredSteps?.GetType().GetMethod("Add");

            foreach (var behavior in spawner.postSpawnBehaviors)
            {
                if (!behavior.mute)
                {
                    if (behavior.DeferredTiming != DeferredStepTiming.BeforeAutoNavMeshBake)
                    {
                        behavior.RunBehavior(spawner.SpawnedProps);
                    }
                    else
                    {
                        IDeferredStep step = behavior.ConstructDeferred(spawner);
                        addMethod?.Invoke(deferredSteps, new object[] { step });
                    }
                }
            }
            return true;
        }
    }
}
