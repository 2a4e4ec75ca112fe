// Stand-in for TestStack.White (not served by NuGet here): the search criteria its callers build,
// turned into a UI Automation condition.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;

namespace TestStack.White.UIItems.Finders
{
    /// <summary>
    /// Every property given must match; criteria are chained as ByAutomationId(..).AndByClassName(..).
    /// </summary>
    public class SearchCriteria
    {
        private readonly List<Tuple<string, AutomationProperty, string>> _conditions = new List<Tuple<string, AutomationProperty, string>>();

        public static SearchCriteria ByAutomationId(string automationId)
        {
            return new SearchCriteria().And("AutomationId", AutomationElement.AutomationIdProperty, automationId);
        }

        public SearchCriteria AndByClassName(string className)
        {
            return And("ClassName", AutomationElement.ClassNameProperty, className);
        }

        internal Condition AutomationCondition
        {
            get
            {
                Condition[] conditions = _conditions.Select(c => (Condition)new PropertyCondition(c.Item2, c.Item3)).ToArray();
                return conditions.Length == 1 ? conditions[0] : new AndCondition(conditions);
            }
        }

        private SearchCriteria And(string name, AutomationProperty property, string value)
        {
            _conditions.Add(Tuple.Create(name, property, value));
            return this;
        }

        /// <summary>
        /// Shown in the callers' log lines, e.g. "AutomationId=4099 and ClassName=RichEdit20WPT".
        /// </summary>
        public override string ToString()
        {
            return string.Join(" and ", _conditions.Select(c => c.Item1 + "=" + c.Item3));
        }
    }
}
