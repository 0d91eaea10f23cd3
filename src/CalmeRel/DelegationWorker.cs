/*
 * Schedules callbacks on scaled frame time through one scene object. Each Create method wraps the
 * callback in a Job, appends it to the lazily created worker's list and returns an Action that
 * cancels the job by marking it finished. Every frame, Update advances all pending jobs by
 * Time.deltaTime and runs their callbacks by type. It logs and ends any job that throws, then
 * drops finished jobs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalmeRel
{
    /// <summary>
    /// Runs delayed, periodic and per-frame jobs on scaled time.
    /// The worker object belongs to the scene, so its jobs end with the scene.
    /// </summary>
    public class DelegationWorker : MonoBehaviour
    {
        private enum eJobType
        {
            Reserved,       // once, after Seconds
            OnPeriod,       // every Interval until Seconds have passed
            OnUpdate        // every frame until Seconds have passed
        }

        private class Job
        {
            public eJobType Type;
            public Action Work;
            public float Seconds;
            public float Interval;
            public float Elapsed;
            public float ElapsedOnInterval;
            public bool Finished;
        }

        private static DelegationWorker s_instance;

        private List<Job> _jobs = new List<Job>();

        private static DelegationWorker Instance
        {
            get
            {
                // A worker destroyed with its scene compares equal to null.
                if (s_instance == null)
                {
                    // Created on first use, in whatever scene is loaded at that moment.
                    s_instance = new GameObject("DelegationWorker").AddComponent<DelegationWorker>();
                }
                return s_instance;
            }
        }

        public static Action CreateReservedJob(float delaySeconds, Action job)
        {
            return AddJob(new Job { Type = eJobType.Reserved, Work = job, Seconds = delaySeconds });
        }

        public static Action CreateJobOnPeriod(float intervalSeconds, float durationSeconds, Action job)
        {
            return AddJob(new Job { Type = eJobType.OnPeriod, Work = job, Seconds = durationSeconds, Interval = intervalSeconds });
        }

        public static Action CreateJobOnUpdate(float durationSeconds, Action job)
        {
            return AddJob(new Job { Type = eJobType.OnUpdate, Work = job, Seconds = durationSeconds });
        }

        // Returns the canceller of the job.
        private static Action AddJob(Job job)
        {
            Instance._jobs.Add(job);
            // Cancelling only sets Finished; the job is skipped from then on and leaves the list
            // at the end of the next Update.
            return () => { job.Finished = true; };
        }

        private void Update()
        {
            // Time.deltaTime is scaled, so a time scale of 0 stops every job from advancing.
            float deltaTime = Time.deltaTime;

            // Jobs added while these run wait for the next frame.
            foreach (Job job in _jobs.ToArray())
            {
                if (job.Finished)
                {
                    continue;
                }

                try
                {
                    RunJob(job, deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogError("[DelegationWorker]Job failed - " + e);
                    job.Finished = true;
                }
            }

            _jobs.RemoveAll(job => job.Finished);
        }

        private static void RunJob(Job job, float deltaTime)
        {
            job.Elapsed += deltaTime;

            switch (job.Type)
            {
                case eJobType.Reserved:
                    if (job.Elapsed >= job.Seconds)
                    {
                        // Finished is set before Work runs, so the job ends even if Work throws; a
                        // delay of 0 fires on the first frame after the job is added.
                        job.Finished = true;
                        job.Work();
                    }
                    return;

                case eJobType.OnPeriod:
                    job.ElapsedOnInterval += deltaTime;
                    if (job.ElapsedOnInterval >= job.Interval)
                    {
                        // Subtracting keeps the overshoot: with interval 0.5 and frames of 0.3,
                        // runs happen at 0.6 elapsed (0.1 carried) and then at 1.2; there is at
                        // most one run per frame, however long the frame.
                        job.ElapsedOnInterval -= job.Interval;
                        job.Work();
                    }
                    break;

                case eJobType.OnUpdate:
                    job.Work();
                    break;
            }

            // Periodic and per-frame jobs end once Elapsed reaches Seconds, after that frame's
            // run, so a per-frame job with duration 0 still runs once.
            if (job.Elapsed >= job.Seconds)
            {
                job.Finished = true;
            }
        }
    }
}
