/*
 * Base for units of work that run either synchronously through Execute or on another task through
 * ExecuteAsync, each logging through an NLog logger.
 */
using System.Threading.Tasks;
using Elvilia.Extensions;

namespace Elvilia.Contexts
{
    public abstract class ContextBase
    {
        private readonly string _contextName;
        public NLog.Logger Logger { get; private set; }

        protected ContextBase()
        {
            // GetType() returns the derived class, so each subclass logs under its own name.
            _contextName = GetType().Name;
            Logger = NLog.LogManager.GetLogger(_contextName);
        }

        public virtual void Execute()
        {
        }

        /// <summary>
        /// Run this context in an async way (i.e. on a different task).
        /// </summary>
        public virtual Task ExecuteAsync()
        {
            return Task.Factory.StartNew(string.Format("execute context {0}", _contextName), () =>
            {
                // Exceptions from Execute are logged here and not rethrown, so the returned task
                // does not fault because of them.
                try
                {
                    Execute();
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex);
                }
            });
        }
    }
}
