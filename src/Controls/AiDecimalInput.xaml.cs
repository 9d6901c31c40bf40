/*
 * Reusable question control with a title and a string answer, both exposed as two-way bindable
 * properties so a page can bind to them. The control makes itself its own binding context, so its
 * internal bindings read and write these properties.
 */
using Xamarin.Forms;

namespace JalmeRio.Controls
{
    public partial class AiDecimalInput : ContentView
    {
        /// <summary>
        /// The registered names match the CLR wrapper properties below. The title defaults to
        /// "Vraag?" and the value to an empty string.
        /// </summary>
        public static readonly BindableProperty QuestionTitleLabelProperty = BindableProperty.Create("QuestionTitle", typeof(string), typeof(AiDecimalInput), "Vraag?", BindingMode.TwoWay);

        public static readonly BindableProperty QuestionValueEntryProperty = BindableProperty.Create("QuestionValue", typeof(string), typeof(AiDecimalInput), "", BindingMode.TwoWay);


        public AiDecimalInput()
        {
            // This is set before InitializeComponent so that bindings created while the layout
            // loads already resolve against this control.
            BindingContext = this;
            InitializeComponent();
        }

        public string QuestionTitle
        {
            get { return (string)GetValue(QuestionTitleLabelProperty); }
            set { SetValue(QuestionTitleLabelProperty, value); }
        }

        public string QuestionValue
        {
            get { return (string)GetValue(QuestionValueEntryProperty); }
            set { SetValue(QuestionValueEntryProperty, value); }
        }
    }
}
