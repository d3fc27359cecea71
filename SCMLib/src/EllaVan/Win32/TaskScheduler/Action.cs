/*
 * Base class for scheduled-task actions that can exist before a task definition does. While an
 * action is unbound, property values such as Id are kept in unboundValues. BindToDefinition
 * creates the matching native action in the definition's collection and replays those values onto
 * it by reflection, after which reads and writes go to the native object. WrapNative wraps an
 * action that is already native, and CreateAction makes an unbound one. Both pick the subclass
 * from TaskActionType, with Execute as the fallback.
 */
namespace EllaVan.Win32.TaskScheduler
{
    using SCMLib;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Represents an action that a task will perform.
    /// </summary>
    public abstract class Action : IDisposable
    {
        /// <summary>
        /// Null until the action is bound. Once set, every property reads and writes through it,
        /// and Dispose releases it.
        /// </summary>
        internal V2Interop.IAction nativeAction;
        /// <summary>
        /// Maps property names to values for settings made before binding. BindToDefinition clears
        /// it and sets it to null.
        /// </summary>
        protected Dictionary<string, object> unboundValues = new Dictionary<string, object>();

        /// <summary>Initializes a new instance of the <see cref="Action"/> class.</summary>
        protected Action() { }



        internal virtual bool IsBound()
        {
            return nativeAction != null;
        }

        /// <summary>
        /// Empty hook for subclasses; the base class does nothing with target.
        /// </summary>
        internal virtual void PrepareTarget(ActionTarget target)
        {
        }

        /// <summary>
        /// Chooses the native action kind by the runtime class name. A subclass with any other
        /// name, even one derived from ExecAction, gets ArgumentException before anything is
        /// created.
        /// </summary>
        internal virtual void BindToDefinition(V2Interop.ITaskDefinition iTask)
        {
            V2Interop.IActionCollection iActions = iTask.Actions;
            switch (this.GetType().Name)
            {
                case "ComHandlerAction":
                    nativeAction = iActions.Create(TaskActionType.ComHandler);
                    break;
                case "ExecAction":
                    nativeAction = iActions.Create(TaskActionType.Execute);
                    break;
                case "EmailAction":
                    nativeAction = iActions.Create(TaskActionType.SendEmail);
                    break;
                case "ShowMessageAction":
                    nativeAction = iActions.Create(TaskActionType.ShowMessage);
                    break;
                default:
                    throw new ArgumentException();
            }
            // The collection COM object is released right after use, while the created action is
            // kept in nativeAction.
            System.Runtime.InteropServices.Marshal.ReleaseComObject(iActions);
            foreach (string name in unboundValues.Keys)
            {
                try
                {
                    // Each stored value is set as a same-named property on the COM object; for
                    // example, unboundValues["Id"] = "a1" becomes nativeAction.Id = "a1".
                    nativeAction.GetType().InvokeMember(name, System.Reflection.BindingFlags.SetProperty, null, nativeAction, new object[] { unboundValues[name] });
                }
                catch (TargetInvocationException tie)
                {
                    // Errors thrown by the property setter surface as their inner exception. Any
                    // other failure, such as an unknown property name, is ignored.
                    throw tie.InnerException;
                }
                catch
                {
                }
            }
            unboundValues.Clear();
            // Once bound, the Id accessors branch on nativeAction first, so they no longer read
            // this dictionary.
            unboundValues = null;
        }

        public virtual void Dispose()
        {
            if (nativeAction != null)
                System.Runtime.InteropServices.Marshal.ReleaseComObject(nativeAction);
        }

        /// <summary>Gets the type of the action.</summary>
        /// <value>The type of action.</value>
        public TaskActionType ActionType
        {
            get
            {
                // A bound action reports the native type. An unbound one infers its type from its
                // subclass, and anything else is treated as Execute.
                if (nativeAction != null)
                    return nativeAction.Type;
                if (this is ComHandlerAction)
                    return TaskActionType.ComHandler;
                else if (this is ShowMessageAction)
                    return TaskActionType.ShowMessage;
                else if (this is EmailAction)
                    return TaskActionType.SendEmail;
                return TaskActionType.Execute;
            }
        }

        /// <summary>
        /// Gets or sets the identifier of the Action. This value is only necessary if a task has multiple actions and you need to differentiate between them.
        /// </summary>
        public virtual string Id
        {
            // If the action is unbound and Id was never set, this returns null, so ToString can
            // return null too.
            get { return nativeAction != null ? nativeAction.Id : unboundValues.ContainsKey("Id") ? (string)unboundValues["Id"] : null; }
            set
            {
                if (nativeAction == null)
                    unboundValues["Id"] = value;
                else
                    nativeAction.Id = value;
            }
        }

        public override string ToString()
        {
            return Id;
        }

        internal static Action WrapNative(V2Interop.IAction iAction)
        {
            // Casts the COM object to the interface for its reported type. Unknown types are
            // wrapped as ExecAction.
            switch (iAction.Type)
            {
                case TaskActionType.ComHandler:
                    return new ComHandlerAction((V2Interop.IComHandlerAction)iAction);
                case TaskActionType.SendEmail:
                    return new EmailAction((V2Interop.IEmailAction)iAction);
                case TaskActionType.ShowMessage:
                    return new ShowMessageAction((V2Interop.IShowMessageAction)iAction);
                case TaskActionType.Execute:
                default:
                    return new ExecAction((V2Interop.IExecAction)iAction);
            }
        }

        /// <summary>Creates an <see cref="Action"/> instance based on an <see cref="TaskActionType"/> value.</summary>
        /// <param name="actionType">Type of the action.</param>
        /// <returns>An <see cref="Action"/> instance of the specified type.</returns>
        public static Action CreateAction(TaskActionType actionType)
        {
            switch (actionType)
            {
                case TaskActionType.ComHandler:
                    return new ComHandlerAction();
                case TaskActionType.SendEmail:
                    return new EmailAction();
                case TaskActionType.ShowMessage:
                    return new ShowMessageAction();
                case TaskActionType.Execute:
                default:
                    return new ExecAction();
            }
        }
    }
}
