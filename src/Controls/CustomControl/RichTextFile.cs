/*
 * Loads RTF content into the box whenever File changes. File is treated as the manifest resource
 * name of a resource embedded in the executing assembly, and the document's content is replaced
 * with it. If no resource has that name, the document is emptied.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SydeLix.MultiFamily.Controls.CustomControl
{
    /// <summary>
    /// FlowDocument を Binding して表示する RichTextBox コントロール
    /// </summary>
    /// <remarks>
    /// フォルダー内にある rtf ファイルを表示するときに使用します。
    /// </remarks>
    public class RichTextFile : RichTextBox
    {
        /// <summary>
        /// The callback runs only when the value changes, so setting the same name again does not
        /// reload.
        /// </summary>
        public static DependencyProperty FileProperty =
            DependencyProperty.Register("File", typeof(string), typeof(RichTextFile), new PropertyMetadata(OnFileChanged));

        public string File
        {
            get => (string)GetValue(FileProperty);
            set => SetValue(FileProperty, value);
        }
        private static void OnFileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as RichTextFile;

            if (d == null)
            {
                return;
            }

            ReadFile(self.File, self.Document);
        }
        private static void ReadFile(string inFilename, FlowDocument inFlowDocument)
        {

            // 実行中のプログラムのアセンブリを取得
            var execAssembly = Assembly.GetExecutingAssembly();
            // Lookup is by full manifest resource name; a name that isn't found returns null and
            // leads to the clearing step below.
            var stream = execAssembly.GetManifestResourceStream(inFilename);

            if (stream != null)
            {
                var textRange = new TextRange(inFlowDocument.ContentStart, inFlowDocument.ContentEnd);
                textRange.Load(stream, DataFormats.Rtf);

                stream.Close();

                return;
            }

            // 存在しない場合は何も表示しない
            inFlowDocument.Blocks.Clear();

        }
    }
}
