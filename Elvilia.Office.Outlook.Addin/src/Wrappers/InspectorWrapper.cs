/*
 * Base for wrappers around a single Outlook inspector. Initialize must run first, since Inner and
 * CurrentItem read the inspector it stores. OnInspectorClose unwires events and reports any
 * failure through HandleWrapperException and the log instead of throwing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Helpers;
using Exception = System.Exception;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;

namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    [ExcludeFromCodeCoverage]
    public abstract partial class InspectorWrapper : WrapperBase
    {
        protected ElviliaAddinModule ElviliaAddinModule { get; private set; }

        protected Inspector Inner { get; private set; }

        public object CurrentItem
        {
            // Reads through Inner, so it fails if called before Initialize.
            get { return Inner.CurrentItem; }
        }

        protected InspectorWrapper(ElviliaAddinModule elviliaAddinModule)
        {
            ElviliaAddinModule = elviliaAddinModule;
        }

        public virtual void Initialize(Inspector inspector)
        {
            Inner = inspector;
            WireEvents();
        }

        /// <summary>
        /// Empty hook for subclasses to override.
        /// </summary>
        public virtual void OnInspectorActivate()
        {
        }

        public virtual void OnInspectorClose()
        {
            try
            {
                UnwireEvents();
            }
            catch (Exception e)
            {
                HandleWrapperException(e);
                Logger.Error("Error while handling inspector close event", e);
            }
        }

        protected InspectorEvents_10_Event InnerEvent
        {
            // Exposes Inner through its event interface, so handlers can be attached without
            // ambiguity between the Inspector's same-named methods and events, such as Close and
            // Activate.
            get { return Inner; }
        }
    }
}
