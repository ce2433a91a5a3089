/*
 * Hosts the scheduler as a Windows service: Main passes a new instance to ServiceBase.Run, OnStart
 * creates and starts a SchedulerDispatcher, and OnStop shuts it down through StopService.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace IxbeDor.Insight.Scheduler
{
    [RunInstaller(true)]
    internal class SQLAdapterService : ServiceBase
    {
        /// <summary>
        /// Assigned only in OnStart, so OnStop expects OnStart to have run first.
        /// </summary>
        private SchedulerDispatcher _scheduler = null;

        private System.ComponentModel.IContainer components = null;
         
        public SQLAdapterService()
        {
        }

        protected override void OnStart(string[] args)
        {
            _scheduler = new SchedulerDispatcher();
            _scheduler.Start();
        }

        protected override void OnStop()
        {
            _scheduler.StopService();

            // Forces a full collection, then blocks until pending finalizers finish before the
            // stop returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public static void Main()
        {
            ServiceBase.Run(new SQLAdapterService());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
    }
}
