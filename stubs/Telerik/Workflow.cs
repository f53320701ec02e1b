// Stand-in for the CMS host's assemblies, which can't be had: workflow (a plain in-process
// workflow runtime that creates and starts instances of a workflow type, and the page approval
// workflow). Written from the callers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Telerik.Workflow
{
    /// <summary>Approval state of an item in a workflow; stored as its int value.</summary>
    public enum ApprovalStatus
    {
        None = 0,
        /// <summary>Checked in and waiting for approval (the library writes 1 when it starts a workflow).</summary>
        Pending = 1,
        Approved = 2,
        /// <summary>Published (the library writes 5 when it publishes).</summary>
        Published = 5
    }

    /// <summary>The page approval workflow: a plain workflow class that knows the item it is about.</summary>
    public class PageWorkflow
    {
        /// <summary>ID of the page content the workflow is about (the "ItemId" parameter).</summary>
        public Guid ItemId { get; set; }
    }

    /// <summary>A workflow created by the <see cref="WorkflowRuntime"/>.</summary>
    public class WorkflowInstance
    {
        private bool started;
        private bool terminated;

        internal WorkflowInstance()
        {
        }

        public bool IsStarted { get { return started; } }

        /// <summary>Starts the workflow.</summary>
        public void Start()
        {
            if (terminated)
            {
                throw new InvalidOperationException("The workflow instance was terminated.");
            }
            if (started)
            {
                throw new InvalidOperationException("The workflow instance is already started.");
            }
            started = true;
        }

        internal void Terminate()
        {
            terminated = true;
        }
    }

    /// <summary>
    /// The workflow runtime of the process: it creates workflows of a given type, passing the
    /// parameters to the workflow object's properties of the same names, and keeps them by
    /// instance ID until they are terminated.
    /// </summary>
    public class WorkflowRuntime
    {
        private static readonly WorkflowRuntime instance = new WorkflowRuntime();

        private readonly object sync = new object();
        private readonly Dictionary<Guid, WorkflowInstance> instances = new Dictionary<Guid, WorkflowInstance>();

        private WorkflowRuntime()
        {
        }

        public static WorkflowRuntime Instance
        {
            get { return instance; }
        }

        /// <summary>The running instance with the ID, or null.</summary>
        public WorkflowInstance GetWorkflow(Guid instanceId)
        {
            lock (sync)
            {
                WorkflowInstance result;
                instances.TryGetValue(instanceId, out result);
                return result;
            }
        }

        /// <summary>Terminates and forgets the instance with the ID; an unknown ID is ignored.</summary>
        public void TerminateWorkflow(Guid instanceId)
        {
            lock (sync)
            {
                WorkflowInstance existing;
                if (instances.TryGetValue(instanceId, out existing))
                {
                    existing.Terminate();
                    instances.Remove(instanceId);
                }
            }
        }

        /// <summary>Creates a workflow of the type under the ID; it runs once <see cref="WorkflowInstance.Start"/> is called.</summary>
        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> parameters, Guid instanceId)
        {
            if (workflowType == null)
            {
                throw new ArgumentNullException("workflowType");
            }

            object workflow = Activator.CreateInstance(workflowType);
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> p in parameters)
                {
                    PropertyInfo property = workflowType.GetProperty(p.Key, BindingFlags.Public | BindingFlags.Instance);
                    if (property == null || !property.CanWrite)
                    {
                        throw new ArgumentException(string.Format("The workflow type {0} has no settable property '{1}'.", workflowType.FullName, p.Key), "parameters");
                    }
                    property.SetValue(workflow, p.Value, null);
                }
            }

            WorkflowInstance result = new WorkflowInstance();
            lock (sync)
            {
                WorkflowInstance existing;
                if (instances.TryGetValue(instanceId, out existing))
                {
                    throw new InvalidOperationException(string.Format("A workflow with the ID {0} is already running.", instanceId));
                }
                instances.Add(instanceId, result);
            }
            return result;
        }
    }
}
