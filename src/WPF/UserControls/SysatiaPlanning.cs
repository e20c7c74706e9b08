/*
 * Keeps 24 checkboxes in step with a two-way bindable sequence of 24 booleans. When initialization
 * finishes, the handler collects the checkboxes from UpperContent and then LowerContent into
 * _hours and watches each one's IsChecked. A tick rebuilds Planning from all the boxes and raises
 * PlanningChanged. In the other direction, a new Planning value sets each box in order, and a null
 * value or one without exactly 24 elements is rejected by validation before it reaches the
 * control.
 */
namespace Telmeria.Sysatia.Sync.WPF.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class SysatiaPlanning : UserControl
    {
        /// <summary>
        /// The default is 24 true values, but a default never triggers OnPlanningChanged, so the
        /// boxes start as the markup sets them. BindsTwoWayByDefault lets ticks flow back to the
        /// bound source.
        /// </summary>
        public static readonly DependencyProperty PlanningProperty =
            DependencyProperty.Register("Planning", typeof(IEnumerable<bool>), typeof(SysatiaPlanning),
                new FrameworkPropertyMetadata(Enumerable.Repeat(true, 24), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPlanningChanged),
                OnPlanningValidate);

        public IEnumerable<bool> Planning
        {
            get { return (IEnumerable<bool>)GetValue(PlanningProperty); }
            set { SetValue(PlanningProperty, value); }
        }

        private static bool OnPlanningValidate(object newValue)
        {
            var planning = newValue as IEnumerable<bool>;
            // Count() enumerates the whole sequence; a sequence of 23 or 25 values makes SetValue
            // throw.
            return planning != null && planning.Count() == 24;
        }

        private static void OnPlanningChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            int i = 0;
            var obj = (SysatiaPlanning)depObj;
            var seq = (IEnumerable<bool>)e.NewValue;
            // Relies on _hours being filled, which happens when initialization finishes; the
            // 24-element validation keeps i inside the array.
            foreach (var val in seq)
            {
                obj._hours[i].IsChecked = val;
                ++i;
            }
        }

        private CheckBox[] _hours;
        public event EventHandler PlanningChanged;
        protected void RaisePlanningChanged()
        {
            if (this.PlanningChanged != null)
            {
                this.PlanningChanged(this, new EventArgs());
            }
        }

        public SysatiaPlanning()
        {
            // Allocated before InitializeComponent so the Initialized handler has an array to
            // fill.
            this._hours = new CheckBox[24];
            this.Initialized += this.SysatiaPlanning_Initialized;
            this.InitializeComponent();
        }

        private void SysatiaPlanning_Initialized(object sender, EventArgs e)
        {
            // The property descriptor gives one callback for every IsChecked change, whatever
            // causes it, including writes from OnPlanningChanged.
            var prop = DependencyPropertyDescriptor.FromProperty(ToggleButton.IsCheckedProperty, typeof(CheckBox));
            int i = 0;
            // Casts every child of both panels to CheckBox and expects 24 in total; the upper
            // panel's boxes take the first indexes.
            foreach (var checkbox in UpperContent.Children.Cast<CheckBox>().Concat(LowerContent.Children.Cast<CheckBox>()))
            {
                prop.AddValueChanged(checkbox, this.Checkbox_Changed);
                _hours[i] = checkbox;
                ++i;
            }
        }

        private void Checkbox_Changed(object sender, EventArgs e)
        {
            // IsChecked.Value throws for a box in the indeterminate state. Setting Planning here
            // re-enters OnPlanningChanged, which writes back the same values, so no further change
            // callbacks follow.
            this.Planning = this._hours.Select(cb => cb.IsChecked.Value).ToArray();
            this.RaisePlanningChanged();
        }
    }
}
