/*
 * Modal choice window with two named options and an optional cancel button. Its message and button
 * captions are dependency properties that the XAML binds to. Each button records its result in
 * Choice before closing, and both option buttons set DialogResult to true, so only Choice tells
 * them apart.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cocktail.View
{
    /// <summary> 選択ダイアログ </summary>
    public partial class ChoiceDialog : Window
    {
        /// <summary> コンストラクタ </summary>
        public ChoiceDialog()
        {
            InitializeComponent();
        }

        /// <summary> メッセージ依存プロパティ </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
                nameof(Message),
                typeof(string),
                typeof(ChoiceDialog),
                new PropertyMetadata(string.Empty));
        /// <summary> メッセージ </summary>
        public string Message
        {
            // Message defaults to an empty string rather than null, so bindings to it get null
            // only if one is set explicitly.
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        /// <summary> キャンセルボタン有効化依存プロパティ </summary>
        public static readonly DependencyProperty IsCancelEnabledProperty =
            DependencyProperty.Register(
                nameof(IsCancelEnabled),
                typeof(bool),
                typeof(ChoiceDialog),
                new PropertyMetadata(false));
        /// <summary> キャンセルボタン有効フラグ </summary>
        public bool IsCancelEnabled 
        {
            get => (bool)GetValue(IsCancelEnabledProperty);
            set => SetValue(IsCancelEnabledProperty, value);
        }

        /// <summary> 選択肢1ボタン依存プロパティ </summary>
        public static readonly DependencyProperty Option1Property =
            DependencyProperty.Register(
                nameof(Option1),
                typeof(string),
                typeof(ChoiceDialog),
                new PropertyMetadata("OK"));
        /// <summary> 選択肢1 </summary>
        public string Option1 
        {
            // Option1 defaults to the caption "OK", and any instance can replace it before the
            // dialog is shown.
            get => (string)GetValue(Option1Property);
            set => SetValue(Option1Property, value);
        }

        /// <summary> 選択肢2ボタン依存プロパティ </summary>
        public static readonly DependencyProperty Option2Property =
            DependencyProperty.Register(
                nameof(Option2),
                typeof(string),
                typeof(ChoiceDialog),
                new PropertyMetadata("Cancel"));
        /// <summary> 選択肢2 </summary>
        public string Option2 
        {
            // Option2 defaults to the caption "Cancel" but still reports Choice.Option2 with a
            // true dialog result, not Choice.Cancel.
            get => (string)GetValue(Option2Property);
            set => SetValue(Option2Property, value);
        }

        /// <summary> 選択結果 </summary>
        public Choice Choice { get; set; } = Choice.Cancel;

        /// <summary> 選択肢1ボタンが押下された時の処理 </summary>
        private void Option1Button_Click(object sender, RoutedEventArgs e)
        {
            Choice = Choice.Option1;
            // A true DialogResult makes ShowDialog return true for either option, so Choice must
            // be read to know which one was pressed.
            this.DialogResult = true;
            Close();
        }
        /// <summary> 選択肢2ボタンが押下された時の処理 </summary>
        private void Option2Button_Click(object sender, RoutedEventArgs e)
        {
            Choice = Choice.Option2;
            this.DialogResult = true;
            Close();
        }
        /// <summary> キャンセルボタンが押下された時の処理 </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset here, so ShowDialog returns false, the same outcome as
            // closing the window without a button, when Choice keeps its initial Cancel.
            Choice = Choice.Cancel;
            Close();
        }
    }

    /// <summary> 選択ダイアログの選択結果 </summary>
    public enum Choice
    {
        /// <summary> 選択肢1が選択された </summary>
        Option1,
        /// <summary> 選択肢2が選択された </summary>
        Option2,
        /// <summary> キャンセルされた（閉じるボタンによる終了も含む） </summary>
        Cancel,
    }
}
