/*
 * Custom control template; DefaultStyleKey makes the control use the default style keyed by its
 * own type.
 */
using System.Windows.Controls;

namespace $rootnamespace$
{
    public class $safeitemname$ : Control
    {
        public $safeitemname$()
        {
            this.DefaultStyleKey = typeof($safeitemname$);
        }
    }
}
