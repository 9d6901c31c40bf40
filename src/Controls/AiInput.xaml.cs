/*
 * Shows a question with a title and collects the answer either as free text or as a choice from a
 * picker, then reports it through the Edited callback. Bindable properties hold the title, the
 * current value, the enabled flag, the option list and the selected index. Assigning
 * PickerItemSource through its property hides the text entry, shows the picker and selects the
 * current value's position, so QuestionValue should be set first.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Controls
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AiInput : ContentView
    {
        /// <summary>
        /// The first two are registered under the names QuestionTitle and QuestionValue, which
        /// differ from their field names.
        /// </summary>
        public static readonly BindableProperty QuestionTitleLabelProperty = BindableProperty.Create("QuestionTitle", typeof(string), typeof(AiInput), "Vraag?", BindingMode.OneWay);
        public static readonly BindableProperty QuestionValueEntryProperty = BindableProperty.Create("QuestionValue", typeof(string), typeof(AiInput), "", BindingMode.OneWay);
        public static readonly BindableProperty InputIsEnabledProperty = BindableProperty.Create("InputIsEnabled", typeof(bool), typeof(AiInput), true, BindingMode.OneWay);
        public static readonly BindableProperty PickerItemSourceProperty = BindableProperty.Create("PickerItemSource", typeof(List<string>), typeof(AiInput), new List<string>() , BindingMode.OneWay);
        public static readonly BindableProperty PickerItemSourceSelectedProperty = BindableProperty.Create("PickerItemSourceSelected", typeof(int), typeof(AiInput), 0, BindingMode.OneWay);

        public AiInput()
        {
            // The control is its own binding source, so its child views read these bindable
            // properties.
            BindingContext = this;
            InitializeComponent();

            questionInput.Completed += (sender, e) => { Edited?.Invoke(questionInput.Text); };
            // Losing focus also reports the current text, so the page receives the value even when
            // the user leaves without pressing Completed.
            questionInput.Unfocused += (sender, e) => { if (!e.IsFocused) Edited?.Invoke(questionInput.Text); };
            // A cleared selection leaves SelectedItem null and reports nothing.
            picker.SelectedIndexChanged += (sender, e) => { if (picker.SelectedItem != null) Edited?.Invoke(picker.SelectedItem.ToString()); };
        }

        public string QuestionTitle
        {
            get { return (String)GetValue(QuestionTitleLabelProperty); }
            set { SetValue(QuestionTitleLabelProperty, value); }
        }

        public string QuestionValue
        {
            get { return (String)GetValue(QuestionValueEntryProperty); }
            set { SetValue(QuestionValueEntryProperty, value); }
        }

        public Boolean InputIsEnabled
        {
            get { return (Boolean)GetValue(InputIsEnabledProperty); }
            set { SetValue(InputIsEnabledProperty, value); }
        }

        public List<string> PickerItemSource
        {
            get { return (List<string>)GetValue(PickerItemSourceProperty); }
            set
            {
                questionInput.IsVisible = false;
                picker.IsVisible = true;

                SetValue(PickerItemSourceProperty, value);

                // A blank value leaves the index alone; a value missing from the list yields -1,
                // e.g. "B" in ["A","C"].
                if (!string.IsNullOrWhiteSpace(QuestionValue))
                    PickerItemSourceSelected = value.IndexOf(QuestionValue);
            }
        }

        public int PickerItemSourceSelected
        {
            get { return (int)GetValue(PickerItemSourceSelectedProperty); }
            set
            {
                SetValue(PickerItemSourceSelectedProperty, value);
            }
        }

        /// <summary>
        /// Each handler invokes this with ?., so nothing happens while it is unassigned.
        /// </summary>
        public Action<string> Edited { get; set; }
    }
}
