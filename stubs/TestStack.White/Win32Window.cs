// Stand-in for TestStack.White (not served by NuGet here): a window found by its handle and the
// controls inside it, read through UI Automation.
using System;
using System.Windows;
using System.Windows.Automation;
using TestStack.White.Factory;
using TestStack.White.Sessions;
using TestStack.White.UIItems.Finders;

namespace TestStack.White.UIItems
{
    public interface IUIItem
    {
        /// <summary>
        /// The item's screen rectangle, read anew on every call.
        /// </summary>
        Rect Bounds { get; }
    }

    internal class UIItem : IUIItem
    {
        private readonly AutomationElement _element;

        public UIItem(AutomationElement element)
        {
            _element = element;
        }

        public Rect Bounds
        {
            get { return _element.Current.BoundingRectangle; }
        }
    }
}

namespace TestStack.White.UIItems.WindowItems
{
    /// <summary>
    /// No lookup is cached, so the factory, option and session are taken and not used.
    /// </summary>
    public class Win32Window
    {
        private readonly AutomationElement _element;

        public Win32Window(AutomationElement automationElement, WindowFactory windowFactory, InitializeOption option, WindowSession windowSession)
        {
            if (automationElement == null)
                throw new ArgumentNullException("automationElement");
            _element = automationElement;
        }

        /// <summary>
        /// The first control below the window that matches, or null when none does.
        /// </summary>
        public IUIItem Get(SearchCriteria searchCriteria)
        {
            AutomationElement found = _element.FindFirst(TreeScope.Descendants, searchCriteria.AutomationCondition);
            return found == null ? null : new UIItem(found);
        }
    }
}

namespace TestStack.White.Factory
{
    public class WindowFactory
    {
        private static readonly WindowFactory DesktopFactory = new WindowFactory();

        public static WindowFactory Desktop
        {
            get { return DesktopFactory; }
        }
    }

    public class InitializeOption
    {
        private static readonly InitializeOption NoCacheOption = new InitializeOption();

        public static InitializeOption NoCache
        {
            get { return NoCacheOption; }
        }
    }
}

namespace TestStack.White.Sessions
{
    public class WindowSession
    {
    }

    /// <summary>
    /// A session that remembers nothing about the window.
    /// </summary>
    public class NullWindowSession : WindowSession
    {
    }
}
