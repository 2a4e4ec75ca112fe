using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.Office.Helpers;

namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    /// <summary>
    /// Wraps the outlook inspector for a read inspector and handles events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MailReadInspectorWrapper : MailInspectorWrapper
    {
        /// <summary>
        /// Created on first access only, so read inspectors that never use it never construct it.
        /// </summary>
        private readonly Lazy<RDOSessionHelper> RDOSessionHelper = new Lazy<RDOSessionHelper>();

        public MailReadInspectorWrapper(ElviliaAddinModule elviliaAddinModule,
                                             MailItemWrapperManager mailItemWrapperManager)
            : base(elviliaAddinModule, mailItemWrapperManager)
        {
            
        }
    }
}
