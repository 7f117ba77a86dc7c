/*
 * Runs at most one job per npc. JobMgr builds jobs by name from the classes it registers,
 * JobEngine starts, steps and interrupts the current job, and each job reports through Step when
 * it is finished.
 */
using System;
using System.Collections.Generic;

namespace XiaWorld
{
    public class JobDef
    {
        public string Name;
        public Type JobType;
    }

    public class JobMgr
    {
        public static JobMgr Instance { get; private set; }
        private readonly Dictionary<string, JobDef> defs = new Dictionary<string, JobDef>();

        public JobMgr()
        {
            Instance = this;
            // Jobs are known by class name, and only JobFight and JobRunAway are registered; an
            // unknown name throws.
            foreach (Type t in new[] { typeof(JobFight), typeof(JobRunAway) })
                defs[t.Name] = new JobDef { Name = t.Name, JobType = t };
        }

        public JobDef GetDef(string name)
        {
            return defs[name];
        }

        public JobBase CreateJob(string name, Thing target, bool cantstop)
        {
            var job = (JobBase)Activator.CreateInstance(defs[name].JobType);
            job.jobdef = defs[name];
            job.Target = target;
            job.CantStop = cantstop;
            return job;
        }
    }

    public abstract class JobBase
    {
        public JobDef jobdef;
        public Npc npc;
        public Thing Target;
        public bool CantStop;

        public virtual void Begin()
        {
        }

        // true when the job is done
        public abstract bool Step(float dt);

        public virtual void OnInterrupt(string reason)
        {
        }
    }

    public class JobEngine
    {
        private readonly Npc npc;
        public JobBase CurJob { get; private set; }

        public JobEngine(Npc n)
        {
            npc = n;
        }

        public void BeginJobImmediately(JobBase job)
        {
            // The old job gets OnInterrupt before the new job's Begin, and anything OnInterrupt
            // started is replaced by the new job.
            InterruptJob("BeginJobImmediately");
            CurJob = job;
            job.npc = npc;
            job.Begin();
        }

        public void InterruptJob(string reason)
        {
            JobBase job = CurJob;
            // CurJob is cleared before OnInterrupt runs, so a job started from OnInterrupt stays
            // current.
            CurJob = null;
            if (job != null)
                job.OnInterrupt(reason);
        }

        public void Step(float dt)
        {
            JobBase job = CurJob;
            // The job is cleared only if it is still current, so a job that starts another during
            // Step leaves the new one running.
            if (job != null && job.Step(dt) && CurJob == job)
                CurJob = null;
        }
    }
}
