/*
 * Builds a two-module WPF window that reads UDF documents as text, lets the user edit that text,
 * and writes it out as PDF, RTF markup or plain text, one document at a time or as a batch. The
 * static BuildDefinition gives the base window two module definitions whose view builders call
 * back into BuildViewerView and BuildBatchView. Those methods create the controls and keep them in
 * nullable fields, and every other method null-checks the fields because they stay null until a
 * view is built. Reading goes through ExtractTextFromUdf and ParseUdfXml, and writing goes through
 * ExportToPdf, ExportToRtf or File.WriteAllText. These static helpers touch no window state, which
 * lets the batch run call them from a worker thread. The viewer keeps its opened paths and active
 * path in fields, and the batch view keeps its own queue and running flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using MelrerexAppFramework;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Grid = System.Windows.Controls.Grid;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;

namespace PrisaTo
{
    /// <summary>
    /// The fields below are shared by both module views: the viewer's opened paths and active path,
    /// the editor font size, and the batch queue and running flag. They live as long as the window
    /// does, so rebuilding a view's controls does not lose them.
    /// </summary>
    public class MainWindow : DetailedMelrerexWindow
    {
        /// <summary>
        /// Controls of the viewer module, assigned in BuildViewerView. They stay null until that
        /// view is built, which is why every method that reads or writes them checks for null first
        /// and quietly does nothing otherwise.
        /// </summary>
        private System.Windows.Controls.ListBox? _filesListBox;
        private System.Windows.Controls.TextBox? _documentEditor;
        private System.Windows.Controls.TextBlock? _activeFileTitle;
        private System.Windows.Controls.TextBox? _editorSearchBox;
        private System.Windows.Controls.TextBlock? _fontSizeIndicator;
        private System.Windows.Controls.TextBlock? _charCountText;
        private System.Windows.Controls.TextBlock? _wordCountText;

        /// <summary>
        /// Controls of the batch module, assigned in BuildBatchView and null until then.
        /// RunBatchConversionAsync returns without a message if the format combo or the output
        /// folder box is still null.
        /// </summary>
        private System.Windows.Controls.ListBox? _batchFilesList;
        private System.Windows.Controls.TextBox? _batchLogBox;
        private System.Windows.Controls.ComboBox? _batchFormatCombo;
        private System.Windows.Controls.TextBox? _batchOutputDirInput;

        /// <summary>
        /// Paths opened in the viewer, in opening order and without duplicates under exact,
        /// case-sensitive string comparison. The viewer's list box is rebuilt from this list each
        /// time rather than holding the data itself, and entries are only ever added, never
        /// removed.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _openedFiles = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Path whose text was last loaded into the editor. It is empty until a document is opened,
        /// and all three single-document export buttons refuse to run while it is empty.
        /// </summary>
        private string _activeFilePath = "";
        /// <summary>
        /// Editor font size in pixels. AdjustFontSize keeps it between 10 and 36 and moves it in
        /// steps of 2 from its start of 14, so it only ever takes even values.
        /// </summary>
        private double _editorFontSize = 14.0;
        /// <summary>
        /// Paths queued for batch conversion, deduplicated on add with exact string comparison. The
        /// batch run converts a snapshot of this list, so later changes to it do not affect a run
        /// that has already started.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _batchFiles = new System.Collections.Generic.List<string>();
        /// <summary>
        /// True while a batch run converts, so that a second start does not write the same outputs
        /// at the same time.
        /// </summary>
        private bool _batchRunning;

        /// <summary>
        /// The base constructor receives the definition first, and the styles are merged only after
        /// it returns and the window instance exists.
        /// </summary>
        public MainWindow()
            : base(BuildDefinition())
        {
            // A parse or merge failure is swallowed. The window then keeps the default control
            // looks but stays fully usable, because nothing else depends on these styles.
            try
            {
                // These are implicit styles, with a TargetType and no key, so they reach every
                // TextBox, ComboBox and ComboBoxItem under this window that does not set its own
                // Style. Values that code sets directly on a control, such as the editors'
                // Background and Foreground, take precedence over these setters. The TextBox
                // template must keep the element named PART_ContentHost, because the TextBox
                // places its text inside it and shows nothing without it.
                System.Windows.ResourceDictionary stylesDict = (System.Windows.ResourceDictionary)System.Windows.Markup.XamlReader.Parse(@"
                <ResourceDictionary xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
                    <Style TargetType='TextBox'>
                        <Setter Property='Background' Value='#0F172A'/>
                        <Setter Property='Foreground' Value='White'/>
                        <Setter Property='BorderBrush' Value='#334155'/>
                        <Setter Property='BorderThickness' Value='1'/>
                        <Setter Property='Padding' Value='8,6'/>
                        <Setter Property='CaretBrush' Value='White'/>
                        <Setter Property='SelectionBrush' Value='#0D9488'/>
                        <Setter Property='Template'>
                            <Setter.Value>
                                <ControlTemplate TargetType='TextBox'>
                                    <Border x:Name='border' Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}' CornerRadius='6'>
                                        <ScrollViewer x:Name='PART_ContentHost' Focusable='false' Margin='2'/>
                                    </Border>
                                    <ControlTemplate.Triggers>
                                        <Trigger Property='IsMouseOver' Value='true'>
                                            <Setter TargetName='border' Property='BorderBrush' Value='#0D9488'/>
                                        </Trigger>
                                        <Trigger Property='IsFocused' Value='true'>
                                            <Setter TargetName='border' Property='BorderBrush' Value='#0D9488'/>
                                            <Setter TargetName='border' Property='BorderThickness' Value='1.5'/>
                                        </Trigger>
                                        <Trigger Property='IsReadOnly' Value='true'>
                                            <Setter Property='Background' Value='#1E293B'/>
                                            <Setter Property='Foreground' Value='#94A3B8'/>
                                            <Setter TargetName='border' Property='BorderBrush' Value='#334155'/>
                                        </Trigger>
                                    </ControlTemplate.Triggers>
                                </ControlTemplate>
                            </Setter.Value>
                        </Setter>
                    </Style>
                    
                    <Style TargetType='ComboBox'>
                        <Setter Property='Background' Value='#0F172A'/>
                        <Setter Property='Foreground' Value='White'/>
                        <Setter Property='BorderBrush' Value='#334155'/>
                        <Setter Property='BorderThickness' Value='1'/>
                        <Setter Property='Padding' Value='8,6'/>
                    </Style>

                    <Style TargetType='ComboBoxItem'>
                        <Setter Property='Background' Value='#0F172A'/>
                        <Setter Property='Foreground' Value='White'/>
                        <Setter Property='Padding' Value='10,8'/>
                        <Style.Triggers>
                            <Trigger Property='IsMouseOver' Value='true'>
                                <Setter Property='Background' Value='#1E293B'/>
                                  <Setter Property='Foreground' Value='White'/>
                            </Trigger>
                            <Trigger Property='IsSelected' Value='true'>
                                <Setter Property='Background' Value='#0D9488'/>
                                <Setter Property='Foreground' Value='White'/>
                            </Trigger>
                        </Style.Triggers>
                    </Style>
                </ResourceDictionary>");
                // Added as a merged dictionary, so any resources the window already holds stay in
                // place alongside these styles.
                this.Resources.MergedDictionaries.Add(stylesDict);
            }
            catch { }
        }

        /// <summary>
        /// Static because it is evaluated as the argument to the base constructor, where the
        /// instance cannot yet be referenced. It describes the app and lists its two modules,
        /// viewer first and batch second. The module views are not built here; they are built later
        /// by the builder callbacks.
        /// </summary>
        private static MelrerexAppDefinition BuildDefinition()
        {
            MelrerexAppDefinition def = new MelrerexAppDefinition
            {
                AppName = "PrisaTo",
                AppVersion = "2.6.0",
                Brand = "PRISATO",
                Title = "UDF Belge ve Dönüştürme Merkezi",
                Subtitle = "UDF belgelerini açın, düzenleyin, PDF ve Word formatına dönüştürün",
                AccentColor = "#0D9488",
                DataFileName = "prisato.json",
                Modules = new System.Collections.Generic.List<MelrerexModuleDefinition>()
            };

            MelrerexModuleDefinition viewModule = new MelrerexModuleDefinition
            {
                Key = "viewer",
                Title = "UDF Görüntüleyici",
                Subtitle = "UDF belgelerini açın, okuyun ve düzenleyin",
                SingularName = "Görüntüleyici",
                MetricLabel = "Açılan Belgeler",
                WorkflowHint = "Dosya Aç butonu veya sürükle bırak ile .udf belgesi ekleyin."
            };
            // The builder receives the panel and the window. The cast assumes the window passed in
            // is this MainWindow, so the viewer's controls land in this instance's fields.
            viewModule.CustomViewBuilder = (panel, win) => ((MainWindow)win).BuildViewerView(panel);
            def.Modules.Add(viewModule);

            MelrerexModuleDefinition batchModule = new MelrerexModuleDefinition
            {
                Key = "batch",
                Title = "Toplu Dönüştürücü",
                Subtitle = "Çoklu UDF belgesini tek tıkla PDF veya Word'e dönüştürün",
                SingularName = "Toplu İşlem",
                MetricLabel = "Toplu Dönüştürülen",
                WorkflowHint = "Eklenecek dosyaları seçin ve dönüştürme ayarlarını belirleyin."
            };
            // Same pattern for the batch module, which fills the batch fields through
            // BuildBatchView.
            batchModule.CustomViewBuilder = (panel, win) => ((MainWindow)win).BuildBatchView(panel);
            def.Modules.Add(batchModule);

            return def;
        }

        /// <summary>
        /// Lays the viewer out as three columns: the opened documents and the drop area on the
        /// left, the editor with search and zoom in the middle, and the export buttons and
        /// statistics on the right. Each control that later methods read or change is stored in a
        /// field as it is created. The handlers it wires all lead to LoadUdfFile, SearchInDocument,
        /// AdjustFontSize, UpdateStats or one of the export methods.
        /// </summary>
        public void BuildViewerView(System.Windows.Controls.StackPanel panel)
        {
            System.Windows.Controls.TextBlock title = new System.Windows.Controls.TextBlock
            {
                Text = "UDF Belge Görüntüleyici ve Düzenleyici",
                FontSize = 22,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White,
                Margin = new Thickness(0, 0, 0, 15)
            };
            panel.Children.Add(title);

            System.Windows.Controls.Grid mainGrid = new System.Windows.Controls.Grid();
            // The outer columns are fixed at 280 and 320 pixels, with lower limits of 240 and 280.
            // The middle column takes whatever width remains.
            mainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(280), MinWidth = 240 });
            mainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1.8, System.Windows.GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(320), MinWidth = 280 });
            panel.Children.Add(mainGrid);

            // Left Column: Files & Open
            System.Windows.Controls.StackPanel leftCol = new System.Windows.Controls.StackPanel { Margin = new Thickness(0, 0, 15, 0) };
            System.Windows.Controls.Grid.SetColumn(leftCol, 0);
            mainGrid.Children.Add(leftCol);

            System.Windows.Controls.Border filesBorder = CreateCard();
            System.Windows.Controls.StackPanel filesSp = new System.Windows.Controls.StackPanel();
            filesBorder.Child = filesSp;
            leftCol.Children.Add(filesBorder);

            filesSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "AÇIK BELGELER",
                Foreground = AccentBrush,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 10)
            });

            System.Windows.Controls.Button openBtn = new System.Windows.Controls.Button
            {
                Content = "📂 Belge Aç (.udf)",
                Height = 34,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 10)
            };
            // The dialog opens at most one document, the one the user picks.
            openBtn.Click += (s, e) => OpenUdfDialog();
            filesSp.Children.Add(openBtn);

            _filesListBox = new System.Windows.Controls.ListBox
            {
                Height = 180,
                Background = ParseBrush("#0F172A"),
                BorderBrush = ParseBrush("#1E293B"),
                Foreground = System.Windows.Media.Brushes.White,
                Padding = new Thickness(5)
            };
            // Selecting an entry reloads that path from disk through LoadUdfFile, which replaces
            // whatever is in the editor, including unsaved edits.
            _filesListBox.SelectionChanged += FilesList_SelectionChanged;
            filesSp.Children.Add(_filesListBox);

            // Drag & Drop Area
            System.Windows.Controls.Border dropBorder = CreateCard();
            // AllowDrop is set on this panel, and its Drop handler below does the loading. A drop
            // outside the card is not handled here.
            System.Windows.Controls.StackPanel dropSp = new System.Windows.Controls.StackPanel
            {
                AllowDrop = true,
                Height = 140,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            dropBorder.Child = dropSp;
            leftCol.Children.Add(dropBorder);

            dropSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "⚖️",
                FontSize = 44,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 10, 0, 5)
            });
            System.Windows.Controls.TextBlock dropText = new System.Windows.Controls.TextBlock
            {
                Text = "Belgeleri Buraya Bırakın",
                Foreground = System.Windows.Media.Brushes.LightGray,
                FontSize = 12,
                FontWeight = System.Windows.FontWeights.SemiBold,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                TextAlignment = System.Windows.TextAlignment.Center
            };
            dropSp.Children.Add(dropText);

            // DragEnter and DragOver both mark a file drop as a copy. For any other kind of data,
            // the effects are left as the event delivers them.
            dropSp.DragEnter += (s, e) =>
            {
                if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
                {
                    e.Effects = System.Windows.DragDropEffects.Copy;
                }
            };
            dropSp.DragOver += (s, e) =>
            {
                if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
                {
                    e.Effects = System.Windows.DragDropEffects.Copy;
                }
            };
            // Whatever its extension, the dropped path goes to LoadUdfFile. There,
            // ExtractTextFromUdf reads .txt and .xml as plain text and treats anything else as a
            // zip archive.
            dropSp.Drop += (s, e) =>
            {
                if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
                {
                    // For the FileDrop format, GetData returns the dropped paths as a string
                    // array.
                    string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                    // With a.udf and b.udf dropped together, only a.udf is opened and b.udf is
                    // ignored.
                    if (files.Length > 0)
                    {
                        LoadUdfFile(files[0]);
                    }
                }
            };

            // Center Column: Document Editor / Viewer
            System.Windows.Controls.StackPanel centerCol = new System.Windows.Controls.StackPanel { Margin = new Thickness(0, 0, 15, 0) };
            System.Windows.Controls.Grid.SetColumn(centerCol, 1);
            mainGrid.Children.Add(centerCol);

            System.Windows.Controls.Border editorBorder = CreateCard();
            System.Windows.Controls.StackPanel editorSp = new System.Windows.Controls.StackPanel();
            editorBorder.Child = editorSp;
            centerCol.Children.Add(editorBorder);

            // Toolbar Area
            System.Windows.Controls.Grid toolGrid = new System.Windows.Controls.Grid { Margin = new Thickness(0, 0, 0, 10) };
            // The title takes the free width, and the search area sizes to its content.
            toolGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            toolGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });

            // Shows the active document's file name once one is loaded, replacing the prompt text.
            _activeFileTitle = new System.Windows.Controls.TextBlock
            {
                Text = "Lütfen Belge Seçin",
                FontSize = 16,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            Grid.SetColumn(_activeFileTitle, 0);
            toolGrid.Children.Add(_activeFileTitle);

            System.Windows.Controls.Grid searchGrid = new System.Windows.Controls.Grid { Width = 200, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
            searchGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });

            _editorSearchBox = new System.Windows.Controls.TextBox
            {
                Height = 28,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                Padding = new Thickness(4, 2, 4, 2),
                Foreground = System.Windows.Media.Brushes.White
            };
            // Every keystroke reruns the search, so the selection follows the term as it is typed.
            _editorSearchBox.TextChanged += (s, e) => SearchInDocument();
            Grid.SetColumn(_editorSearchBox, 0);
            searchGrid.Children.Add(_editorSearchBox);

            System.Windows.Controls.Button clearSearchBtn = new System.Windows.Controls.Button
            {
                Content = "🔍",
                Width = 28,
                Height = 28,
                Margin = new Thickness(4, 0, 0, 0)
            };
            // Despite the magnifier icon, this button clears the term. The TextChanged handler
            // then runs SearchInDocument, which returns early on an empty term and leaves the last
            // selection in place.
            clearSearchBtn.Click += (s, e) =>
            {
                if (_editorSearchBox != null) _editorSearchBox.Text = "";
            };
            Grid.SetColumn(clearSearchBtn, 1);
            searchGrid.Children.Add(clearSearchBtn);

            Grid.SetColumn(searchGrid, 1);
            toolGrid.Children.Add(searchGrid);

            editorSp.Children.Add(toolGrid);

            // Text Editor
            _documentEditor = new System.Windows.Controls.TextBox
            {
                Height = 350,
                IsReadOnly = false,
                AcceptsReturn = true,
                AcceptsTab = true,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                FontFamily = new System.Windows.Media.FontFamily("Calibri"),
                FontSize = _editorFontSize,
                Padding = new Thickness(12),
                Background = ParseBrush("#0F172A"),
                Foreground = System.Windows.Media.Brushes.White,
                BorderBrush = ParseBrush("#334155"),
                // The search selects its match while the search box keeps focus, so the selection
                // must show without focus too.
                IsInactiveSelectionHighlightEnabled = true
            };
            editorSp.Children.Add(_documentEditor);

            // Font & Zoom Controls
            System.Windows.Controls.StackPanel zoomControls = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };
            editorSp.Children.Add(zoomControls);

            System.Windows.Controls.Button zoomOutBtn = new System.Windows.Controls.Button
            {
                Content = "A-",
                Width = 32,
                Height = 28,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 0, 5, 0)
            };
            // Each press moves the size by 2 in either direction, and AdjustFontSize clamps the
            // result and updates the indicator.
            zoomOutBtn.Click += (s, e) => AdjustFontSize(-2.0);
            zoomControls.Children.Add(zoomOutBtn);

            // The initial text matches the starting size of 14. AdjustFontSize rewrites it after
            // each change so the two never diverge.
            _fontSizeIndicator = new System.Windows.Controls.TextBlock
            {
                Text = $"Boyut: {_editorFontSize}px",
                Foreground = System.Windows.Media.Brushes.LightGray,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 10, 0),
                FontSize = 12
            };
            zoomControls.Children.Add(_fontSizeIndicator);

            System.Windows.Controls.Button zoomInBtn = new System.Windows.Controls.Button
            {
                Content = "A+",
                Width = 32,
                Height = 28,
                FontWeight = System.Windows.FontWeights.Bold
            };
            zoomInBtn.Click += (s, e) => AdjustFontSize(2.0);
            zoomControls.Children.Add(zoomInBtn);

            // Right Column: Export options & statistics
            System.Windows.Controls.StackPanel rightCol = new System.Windows.Controls.StackPanel();
            System.Windows.Controls.Grid.SetColumn(rightCol, 2);
            mainGrid.Children.Add(rightCol);

            System.Windows.Controls.Border exportBorder = CreateCard();
            System.Windows.Controls.StackPanel exportSp = new System.Windows.Controls.StackPanel();
            exportBorder.Child = exportSp;
            rightCol.Children.Add(exportBorder);

            exportSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "FORMAT DÖNÜŞTÜRME",
                Foreground = AccentBrush,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 15)
            });

            // The three export buttons act on the editor's text, and only once a document has been
            // opened.
            System.Windows.Controls.Button exportPdfBtn = new System.Windows.Controls.Button
            {
                Content = "📕 PDF Belgesine Dönüştür",
                Height = 40,
                FontWeight = System.Windows.FontWeights.Bold,
                Background = ParseBrush("#DC2626"),
                Foreground = System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 10)
            };
            exportPdfBtn.Click += (s, e) => ExportActiveToPdf();
            exportSp.Children.Add(exportPdfBtn);

            // The Word button writes RTF markup through ExportToRtf under the name the user
            // chooses.
            System.Windows.Controls.Button exportDocxBtn = new System.Windows.Controls.Button
            {
                Content = "📘 Word Belgesine Dönüştür",
                Height = 40,
                FontWeight = System.Windows.FontWeights.Bold,
                Background = ParseBrush("#2563EB"),
                Foreground = System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 10)
            };
            exportDocxBtn.Click += (s, e) => ExportActiveToWord();
            exportSp.Children.Add(exportDocxBtn);

            System.Windows.Controls.Button exportTxtBtn = new System.Windows.Controls.Button
            {
                Content = "📝 Düz Metin Olarak Kaydet (TXT)",
                Height = 40,
                FontWeight = System.Windows.FontWeights.Bold,
                Background = ParseBrush("#0D9488"),
                Foreground = System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(0)
            };
            exportTxtBtn.Click += (s, e) => ExportActiveToTxt();
            exportSp.Children.Add(exportTxtBtn);

            // Stats Card
            System.Windows.Controls.Border statsBorder = CreateCard();
            System.Windows.Controls.StackPanel statsSp = new System.Windows.Controls.StackPanel();
            statsBorder.Child = statsSp;
            rightCol.Children.Add(statsBorder);

            statsSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "BELGE BİLGİLERİ",
                Foreground = System.Windows.Media.Brushes.LightGray,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 10)
            });

            // AddDetailRow returns the value TextBlock. It is kept in a field so that UpdateStats
            // can rewrite it later.
            _charCountText = AddDetailRow(statsSp, "Karakter Sayısı:", "0");
            _wordCountText = AddDetailRow(statsSp, "Kelime Sayısı:", "0");

            // Subscribed after both statistics fields are set, so the first text change already
            // has both targets to update.
            _documentEditor.TextChanged += (s, e) => UpdateStats();

            // Fills the list from _openedFiles. When a document is already active, selecting it
            // raises SelectionChanged, which reloads that document into the newly created editor.
            // A view built again therefore shows the same document again.
            RefreshFilesList();
        }

        /// <summary>
        /// Lays the batch module out as a wider left column holding the queue and a right column
        /// with the format, output folder and start button. A full-width log card sits below both
        /// columns. Like the viewer, it stores the controls that other methods use in fields.
        /// </summary>
        public void BuildBatchView(System.Windows.Controls.StackPanel panel)
        {
            System.Windows.Controls.TextBlock title = new System.Windows.Controls.TextBlock
            {
                Text = "Toplu UDF Belge Dönüştürme Sistemi",
                FontSize = 22,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White,
                Margin = new Thickness(0, 0, 0, 15)
            };
            panel.Children.Add(title);

            System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1.5, System.Windows.GridUnitType.Star) });
            // The settings column gets one share of the width against the queue's 1.5 shares, but
            // it never narrows below 320.
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star), MinWidth = 320 });
            panel.Children.Add(grid);

            System.Windows.Controls.StackPanel leftCol = new System.Windows.Controls.StackPanel { Margin = new Thickness(0, 0, 15, 0) };
            System.Windows.Controls.Grid.SetColumn(leftCol, 0);
            grid.Children.Add(leftCol);

            System.Windows.Controls.Border filesCard = CreateCard();
            System.Windows.Controls.StackPanel filesSp = new System.Windows.Controls.StackPanel();
            filesCard.Child = filesSp;
            leftCol.Children.Add(filesCard);

            filesSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "DÖNÜŞTÜRÜLECEK UDF BELGELERİ",
                Foreground = AccentBrush,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 10)
            });

            System.Windows.Controls.Grid btnGrid = new System.Windows.Controls.Grid { Margin = new Thickness(0, 0, 0, 10) };
            btnGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            btnGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            System.Windows.Controls.Button addBtn = new System.Windows.Controls.Button
            {
                Content = "➕ Dosya Ekle...",
                Height = 34,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 0, 5, 0)
            };
            // Add keeps entries that are already queued, while clear empties the queue and writes
            // a line to the log.
            addBtn.Click += (s, e) => OpenBatchFilesDialog();
            Grid.SetColumn(addBtn, 0);
            btnGrid.Children.Add(addBtn);

            System.Windows.Controls.Button clearBtn = new System.Windows.Controls.Button
            {
                Content = "🗑 Listeyi Temizle",
                Height = 34,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(5, 0, 0, 0)
            };
            clearBtn.Click += (s, e) => ClearBatchList();
            Grid.SetColumn(clearBtn, 1);
            btnGrid.Children.Add(clearBtn);

            filesSp.Children.Add(btnGrid);

            _batchFilesList = new System.Windows.Controls.ListBox
            {
                Height = 260,
                Background = ParseBrush("#0F172A"),
                BorderBrush = ParseBrush("#1E293B"),
                Foreground = System.Windows.Media.Brushes.White,
                Padding = new Thickness(5)
            };
            filesSp.Children.Add(_batchFilesList);

            System.Windows.Controls.StackPanel rightCol = new System.Windows.Controls.StackPanel();
            System.Windows.Controls.Grid.SetColumn(rightCol, 1);
            grid.Children.Add(rightCol);

            System.Windows.Controls.Border settingsCard = CreateCard();
            System.Windows.Controls.StackPanel settingsSp = new System.Windows.Controls.StackPanel();
            settingsCard.Child = settingsSp;
            rightCol.Children.Add(settingsCard);

            settingsSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "DÖNÜŞTÜRME SEÇENEKLERİ",
                Foreground = AccentBrush,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 15)
            });

            settingsSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "Hedef Format:",
                Foreground = System.Windows.Media.Brushes.LightGray,
                Margin = new Thickness(0, 0, 0, 5)
            });
            _batchFormatCombo = new System.Windows.Controls.ComboBox
            {
                Height = 34,
                Margin = new Thickness(0, 0, 0, 15)
            };
            // The Tag strings are what the batch run reads: they choose the writer and become the
            // output extension. PDF starts selected, and if nothing is selected the run falls back
            // to pdf.
            _batchFormatCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "📕 Adobe PDF Belgesi (*.pdf)", Tag = "pdf", IsSelected = true });
            _batchFormatCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "📘 Microsoft Word Belgesi (*.docx)", Tag = "docx" });
            _batchFormatCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "📝 Sade Metin Belgesi (*.txt)", Tag = "txt" });
            settingsSp.Children.Add(_batchFormatCombo);

            settingsSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "Hedef Kayıt Klasörü:",
                Foreground = System.Windows.Media.Brushes.LightGray,
                Margin = new Thickness(0, 0, 0, 5)
            });
            System.Windows.Controls.Grid outGrid = new System.Windows.Controls.Grid { Margin = new Thickness(0, 0, 0, 20) };
            outGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            outGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = System.Windows.GridLength.Auto });

            _batchOutputDirInput = new System.Windows.Controls.TextBox
            {
                Height = 34,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center
            };
            // Defaults to the current user's desktop folder. The run later checks that whatever
            // the box holds exists as a folder.
            _batchOutputDirInput.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            Grid.SetColumn(_batchOutputDirInput, 0);
            outGrid.Children.Add(_batchOutputDirInput);

            System.Windows.Controls.Button browseBtn = new System.Windows.Controls.Button
            {
                Content = "Seç...",
                Width = 70,
                Height = 34,
                Margin = new Thickness(8, 0, 0, 0)
            };
            browseBtn.Click += (s, e) => SelectBatchOutputDir();
            Grid.SetColumn(browseBtn, 1);
            outGrid.Children.Add(browseBtn);

            settingsSp.Children.Add(outGrid);

            System.Windows.Controls.Button runBatchBtn = new System.Windows.Controls.Button
            {
                Content = "⚡ Toplu Dönüştürmeyi Başlat",
                Height = 42,
                FontWeight = System.Windows.FontWeights.Bold,
                Background = AccentBrush,
                Foreground = System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(0)
            };
            // The handler awaits the run, so the window stays responsive while the worker
            // converts. A second click during that time is turned away by _batchRunning.
            runBatchBtn.Click += async (s, e) => await RunBatchConversionAsync();
            settingsSp.Children.Add(runBatchBtn);

            System.Windows.Controls.Border logCard = CreateCard();
            System.Windows.Controls.StackPanel logSp = new System.Windows.Controls.StackPanel();
            logCard.Child = logSp;
            // The log card is added to the outer panel rather than to a column, so it sits under
            // the grid across its full width.
            panel.Children.Add(logCard);

            logSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "İŞLEM GEÇMİŞİ GÜNLÜĞÜ",
                Foreground = System.Windows.Media.Brushes.LightGray,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 5)
            });
            // Read-only to the user and written only through AppendBatchLog. The local Background
            // and Foreground set here take precedence over the style's read-only colors.
            _batchLogBox = new System.Windows.Controls.TextBox
            {
                Height = 100,
                IsReadOnly = true,
                AcceptsReturn = true,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                Padding = new Thickness(6),
                Background = ParseBrush("#0F172A"),
                Foreground = System.Windows.Media.Brushes.LightGreen,
                BorderBrush = ParseBrush("#334155")
            };
            logSp.Children.Add(_batchLogBox);

            // Repopulates the queue list from _batchFiles, so queued paths reappear if the view is
            // built again.
            RefreshBatchList();
        }

        /// <summary>
        /// Returns document text and never throws for unreadable input. Any failure becomes a
        /// bracketed error message starting with "[Hata:". The viewer shows it as text, and the
        /// batch run counts it as a failure. Files ending in .txt or .xml are read as plain UTF-8.
        /// Everything else is opened as a zip archive.
        /// </summary>
        public static string ExtractTextFromUdf(string udfPath)
        {
            try
            {
                // The extension decides the branch. For example, notes.TXT lowercases to .txt and
                // is read as plain text, while report.udf, or a path with no extension, goes to
                // the zip branch.
                string ext = Path.GetExtension(udfPath).ToLowerInvariant();
                if (ext == ".txt" || ext == ".xml")
                {
                    return File.ReadAllText(udfPath, Encoding.UTF8);
                }

                // A file that is not a zip archive makes OpenRead throw, and the catch below turns
                // that exception into the error text.
                using (ZipArchive archive = ZipFile.OpenRead(udfPath))
                {
                    // 1. Try to read content.xml directly
                    ZipArchiveEntry contentEntry = archive.GetEntry("content.xml");
                    // GetEntry matches the exact full entry name content.xml. If that entry
                    // exists, its text alone is returned and no other entry is read.
                    if (contentEntry != null)
                    {
                        using (Stream stream = contentEntry.Open())
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            string xmlContent = reader.ReadToEnd();
                            return ParseUdfXml(xmlContent);
                        }
                    }

                    // 2. Fallback: read the first XML entry in the archive
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Entry.Name is the last segment of the entry path, so an XML entry inside
                        // a folder also qualifies. The first one in the archive's entry order
                        // wins.
                        if (entry.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                        {
                            using (Stream stream = entry.Open())
                            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                            {
                                string xmlContent = reader.ReadToEnd();
                                return ParseUdfXml(xmlContent);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception's own message follows the fixed text, so the batch log shows why
                // this particular read failed.
                return $"[Hata: UDF belgesi okunamadı. Dosya biçimi geçersiz veya şifreli olabilir. Detay: {ex.Message}]";
            }

            // Reached only when the archive opened but held no entry whose name ends in .xml.
            return "[Hata: Belge içeriği (content.xml) arşiv içinde bulunamadı.]";
        }

        /// <summary>
        /// Turns UDF XML into plain text in three steps: it marks paragraph and line breaks as
        /// newlines, drops all tags, and decodes entities. For example,
        /// &lt;paragraph&gt;A&lt;/paragraph&gt;&lt;paragraph&gt;B&lt;/paragraph&gt; becomes \nA\nB
        /// after stripping and A\nB after the final Trim.
        /// </summary>
        private static string ParseUdfXml(string xmlContent)
        {
            try
            {
                // Newlines are inserted before the tags are removed, because once the tags are
                // stripped nothing marks where a paragraph began. The first replacement leaves the
                // closing </paragraph alone, since that text does not contain <paragraph.
                string modified = xmlContent
                    .Replace("<paragraph", "\n<paragraph")
                    .Replace("<p>", "\n")
                    .Replace("</p>", "")
                    .Replace("<br/>", "\n")
                    .Replace("<br />", "\n");

                // Strips every angle-bracket tag, including XML declarations. A CDATA section is
                // matched whole and replaced by its text, so a '<' or '>' inside it stays text.
                Regex regex = new Regex(@"<!\[CDATA\[(.*?)\]\]>|<[^>]*>", RegexOptions.Singleline);
                // Group 1 holds a CDATA body. For an ordinary tag the group takes no part in the
                // match and yields an empty string, so the tag disappears. For example,
                // <b>x</b><![CDATA[1<2]]> becomes x1<2.
                string text = regex.Replace(modified, match => match.Groups[1].Value);
                // Entities are decoded after the tags are stripped. A decoded "&lt;b&gt;"
                // therefore stays in the text as "<b>" instead of being removed as a tag.
                return WebUtility.HtmlDecode(text).Trim();
            }
            catch
            {
                // If parsing fails, the raw XML is returned unchanged, so the editor still shows
                // something.
                return xmlContent;
            }
        }

        /// <summary>
        /// Windows-1254, the Turkish code page that the RTF header declares and that the PDF fonts'
        /// encoding maps to glyphs. Each character it writes is one byte.
        /// </summary>
        private static readonly Encoding TurkishEncoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1254)!;

        /// <summary>
        /// Builds a one-page PDF by hand: a catalog, a page tree, one page with two Type1 fonts,
        /// and one content stream holding a fixed heading followed by the non-empty lines of the
        /// text. Objects are numbered 1 to 4, and their starting offsets are recorded as they are
        /// appended. The xref table and startxref at the end point back to those offsets. Lines
        /// that do not fit are left out; no second page is started.
        /// </summary>
        private static void ExportToPdf(string text, string outputPath)
        {
            // Splitting on LF alone leaves a CR at the end of each CRLF line, and the Trim below
            // removes it.
            string[] lines = text.Split('\n');
            StringBuilder pdfSb = new StringBuilder();
            
            pdfSb.AppendLine("%PDF-1.4");
            // The xref table below lists where each object starts. In Windows-1254 a character is a
            // byte, so the builder's length is the byte offset.
            int[] objectOffsets = new int[5];
            // Object 1 starts right after the header line. For example, it starts at 10 when the
            // newline is CR LF, since %PDF-1.4 is 8 characters long.
            objectOffsets[1] = pdfSb.Length;
            pdfSb.AppendLine("1 0 obj");
            pdfSb.AppendLine("<< /Type /Catalog /Pages 2 0 R >>");
            pdfSb.AppendLine("endobj");
            objectOffsets[2] = pdfSb.Length;
            pdfSb.AppendLine("2 0 obj");
            pdfSb.AppendLine("<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
            pdfSb.AppendLine("endobj");
            objectOffsets[3] = pdfSb.Length;
            pdfSb.AppendLine("3 0 obj");
            // Both fonts keep WinAnsiEncoding except for codes 208, 221, 222, 240, 253 and 254.
            // The Differences array maps each of these codes to the glyph name listed after it, so
            // those Windows-1254 bytes print as the listed letters. F1 is the bold heading font
            // and F2 is the body font.
            pdfSb.AppendLine("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 << /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding << /Type /Encoding /BaseEncoding /WinAnsiEncoding /Differences [208 /Gbreve 221 /Idotaccent 222 /Scedilla 240 /gbreve 253 /dotlessi 254 /scedilla] >> >> /F2 << /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding << /Type /Encoding /BaseEncoding /WinAnsiEncoding /Differences [208 /Gbreve 221 /Idotaccent 222 /Scedilla 240 /gbreve 253 /dotlessi 254 /scedilla] >> >> >> >> /Contents 4 0 R >>");
            pdfSb.AppendLine("endobj");

            StringBuilder contentSb = new StringBuilder();
            // Td moves relative to the start of the previous line. The heading therefore starts at
            // 50 800, and the following lines sit 30, then 20, then 15 units lower each.
            contentSb.AppendLine("BT");
            contentSb.AppendLine("/F1 18 Tf");
            contentSb.AppendLine("50 800 Td");
            contentSb.AppendLine("(PRISATO DOCUMENT CONVERSION) Tj");
            contentSb.AppendLine("/F2 12 Tf");
            contentSb.AppendLine("0 -30 Td");
            contentSb.AppendLine("(Exported automatically from PrisaTo Suite) Tj");
            contentSb.AppendLine("0 -20 Td");
            // An empty string draws nothing; it only adds one step of spacing before the body.
            contentSb.AppendLine("() Tj");

            // yPos counts down by 15 for each written line, starting from 730, and the loop stops
            // once it falls below 50. After 46 lines it reaches 40, so at most 46 non-empty lines
            // are written and the rest is dropped.
            int yPos = 730;
            foreach (string line in lines)
            {
                // Parentheses delimit literal strings in a PDF content stream and a backslash
                // starts an escape, so all three are escaped, the backslash first so that the
                // escapes added for the parentheses are not doubled.
                string cleanLine = line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Trim();
                // Blank lines, and lines holding only spaces, are skipped entirely and take no
                // vertical space.
                if (cleanLine.Length > 0)
                {
                    contentSb.AppendLine("0 -15 Td");
                    contentSb.AppendLine($"({cleanLine}) Tj");
                    yPos -= 15;
                    if (yPos < 50) break;
                }
            }
            contentSb.AppendLine("ET");

            string contentStr = contentSb.ToString();
            // In Windows-1254 a character is a byte, so the character count is the byte length.
            int contentLength = contentStr.Length;
            // The content stream is object 4. Like the others, its offset is taken before its
            // header line is appended.
            objectOffsets[4] = pdfSb.Length;
            pdfSb.AppendLine("4 0 obj");
            // Length is the content string's size, which is computed before the string is
            // appended.
            pdfSb.AppendLine($"<< /Length {contentLength} >>");
            pdfSb.AppendLine("stream");
            pdfSb.Append(contentStr);
            pdfSb.AppendLine("endstream");
            pdfSb.AppendLine("endobj");
            // startxref must point at the xref keyword, so this offset is taken just before that
            // line is appended.
            int xrefOffset = pdfSb.Length;
            pdfSb.AppendLine("xref");
            pdfSb.AppendLine("0 5");
            // Entry 0 heads the free list. Each in-use entry is a 10-digit offset; for example, an
            // offset of 10 is written as 0000000010 00000 n.
            pdfSb.AppendLine("0000000000 65535 f");
            pdfSb.AppendLine($"{objectOffsets[1]:D10} 00000 n");
            pdfSb.AppendLine($"{objectOffsets[2]:D10} 00000 n");
            pdfSb.AppendLine($"{objectOffsets[3]:D10} 00000 n");
            pdfSb.AppendLine($"{objectOffsets[4]:D10} 00000 n");
            pdfSb.AppendLine("trailer");
            pdfSb.AppendLine("<< /Size 5 /Root 1 0 R >>");
            pdfSb.AppendLine("startxref");
            pdfSb.AppendLine(xrefOffset.ToString());
            pdfSb.AppendLine("%%EOF");

            // The %PDF header has to come first, and a single-byte code page encoding writes no
            // preamble ahead of it.
            File.WriteAllText(outputPath, pdfSb.ToString(), TurkishEncoding);
        }

        /// <summary>
        /// Writes the text as a minimal RTF document with one font, a declaration of the Turkish
        /// code page, and one \par for each newline.
        /// </summary>
        private static void ExportToRtf(string text, string outputPath)
        {
            StringBuilder rtfSb = new StringBuilder();
            // The header declares code page 1254, the same code page as TurkishEncoding used for
            // the write below. Non-ASCII bytes are therefore read back in the code page they were
            // written in.
            rtfSb.Append("{\\rtf1\\ansi\\ansicpg1254\\deff0\\nouicompat{\\fonttbl{\\f0\\fnil\\fcharset162 Calibri;}}");
            rtfSb.Append("{\\colortbl ;\\red0\\green0\\blue0;}");
            rtfSb.Append("\\viewkind4\\uc1\\ctrl2\\f0\\fs24\\lang1055 ");

            // Backslash is escaped first, so the escapes added for the braces are not doubled. For
            // example, a{b}\nc becomes a\{b\}\par, then a newline, then c.
            string escaped = text.Replace("\\", "\\\\")
                                 .Replace("{", "\\{")
                                 .Replace("}", "\\}")
                                 .Replace("\n", "\\par\n");

            rtfSb.Append(escaped);
            // Closes the group that the header opened.
            rtfSb.Append("}");

            File.WriteAllText(outputPath, rtfSb.ToString(), TurkishEncoding);
        }

        /// <summary>
        /// The filter lists .udf first but also allows any file. The chosen path goes through
        /// LoadUdfFile, just like a drop or a list selection.
        /// </summary>
        private void OpenUdfDialog()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "UDF Belgeleri|*.udf|Tüm Dosyalar|*.*",
                Title = "UDF Belgesi Seç"
            };

            if (dialog.ShowDialog() == true)
            {
                LoadUdfFile(dialog.FileName);
            }
        }

        /// <summary>
        /// Shared entry for the dialog, a drop and a list selection. It reads the text, puts it in
        /// the editor, marks the path active and adds it to the list if it is new.
        /// </summary>
        private void LoadUdfFile(string filePath)
        {
            // A blank or missing path returns without a message or a log entry.
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return;

            try
            {
                SetStatusText("UDF Dosyası Okunuyor...");
                Log("UDF Açılıyor: " + filePath);
                // ExtractTextFromUdf does not throw for a bad document. An unreadable one arrives
                // here as the [Hata: text, is shown in the editor, and still becomes the active,
                // listed path.
                string text = ExtractTextFromUdf(filePath);

                if (_documentEditor != null)
                {
                    // Setting Text raises TextChanged, which recounts the statistics.
                    _documentEditor.Text = text;
                }

                _activeFilePath = filePath;
                if (_activeFileTitle != null)
                {
                    _activeFileTitle.Text = Path.GetFileName(filePath);
                }

                // The path is added before RefreshFilesList runs. That refresh selects the active
                // path, which raises SelectionChanged and calls this method again for the same
                // path. The nested call finds the path already listed, skips the refresh, and so
                // ends the chain. Refreshing before adding would make each nested call refresh
                // again.
                if (!_openedFiles.Contains(filePath))
                {
                    _openedFiles.Add(filePath);
                    RefreshFilesList();
                }

                SetStatusText("Belge başarıyla yüklendi.");
                Log("Belge başarıyla yüklendi: " + Path.GetFileName(filePath));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Belge yüklenirken hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                Log("Yükleme Hatası: " + ex.Message);
            }
        }

        /// <summary>
        /// SelectedItem is the path string itself, because RefreshFilesList adds the raw paths as
        /// items. It is null while the list is being cleared, and that case is ignored.
        /// </summary>
        private void FilesList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string? selectedPath = _filesListBox?.SelectedItem as string;
            if (selectedPath != null)
            {
                LoadUdfFile(selectedPath);
            }
        }

        /// <summary>
        /// Rebuilds the items from _openedFiles and then reselects the active path, which triggers
        /// a reload through the selection handler.
        /// </summary>
        private void RefreshFilesList()
        {
            if (_filesListBox == null) return;
            _filesListBox.Items.Clear();
            foreach (string path in _openedFiles)
            {
                _filesListBox.Items.Add(path);
            }
            // Selection is restored only when a document is active; with none active, the rebuilt
            // list stays unselected.
            if (!string.IsNullOrEmpty(_activeFilePath))
            {
                _filesListBox.SelectedItem = _activeFilePath;
            }
        }

        /// <summary>
        /// Clamps the new size to the range 10 to 36. At 36, another A+ press stays at 36, and from
        /// the starting 14 one A- press gives 12.
        /// </summary>
        private void AdjustFontSize(double delta)
        {
            _editorFontSize = Math.Max(10.0, Math.Min(36.0, _editorFontSize + delta));
            if (_documentEditor != null)
            {
                _documentEditor.FontSize = _editorFontSize;
            }
            if (_fontSizeIndicator != null)
            {
                _fontSizeIndicator.Text = $"Boyut: {_editorFontSize}px";
            }
        }

        /// <summary>
        /// Each run searches from index 0, so it always selects the first case-insensitive match.
        /// For example, the term an in Ankara selects the first two characters.
        /// </summary>
        private void SearchInDocument()
        {
            if (_documentEditor == null || _editorSearchBox == null) return;
            string searchTerm = _editorSearchBox.Text;
            // An empty term returns without touching the editor's current selection.
            if (string.IsNullOrEmpty(searchTerm)) return;

            // IndexOf returns -1 when the term does not occur, and the selection is then left as
            // it was.
            int index = _documentEditor.Text.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase);
            if (index >= 0)
            {
                // Focus stays in the search box, so the next keystroke extends the search term
                // instead of replacing the selected document text.
                _documentEditor.Select(index, searchTerm.Length);
            }
        }

        /// <summary>
        /// Recounts characters and words from the editor's text. For example, "Merhaba  dünya"
        /// followed by CR LF gives 16 characters and 2 words, because the double space and the CR
        /// LF produce only empty entries, which are removed.
        /// </summary>
        private void UpdateStats()
        {
            if (_documentEditor == null) return;
            string text = _documentEditor.Text;
            if (_charCountText != null)
            {
                _charCountText.Text = text.Length.ToString();
            }
            if (_wordCountText != null)
            {
                // Spaces, tabs, CR and LF separate words.
                int words = string.IsNullOrWhiteSpace(text) ? 0 : text.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
                _wordCountText.Text = words.ToString();
            }
        }

        /// <summary>
        /// Checks that a document was opened, asks for a target, and writes the editor's current
        /// text through ExportToPdf. Cancelling the dialog does nothing. A write failure is
        /// reported in a message box only and does not reach the log.
        /// </summary>
        private void ExportActiveToPdf()
        {
            if (string.IsNullOrEmpty(_activeFilePath) || _documentEditor == null)
            {
                System.Windows.MessageBox.Show("Lütfen önce bir belge açın.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "PDF Belgeleri|*.pdf",
                FileName = Path.GetFileNameWithoutExtension(_activeFilePath) + ".pdf",
                Title = "PDF Olarak Kaydet"
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    SetStatusText("PDF'ye dönüştürülüyor...");
                    Log("PDF Dışa Aktarma: " + dialog.FileName);
                    ExportToPdf(_documentEditor.Text, dialog.FileName);
                    SetStatusText("Belge başarıyla PDF formatına dönüştürüldü.");
                    Log("Dönüşüm Başarılı: " + dialog.FileName);
                    System.Windows.MessageBox.Show("UDF belgesi başarıyla PDF formatına dönüştürüldü!", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Dönüştürme sırasında hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Same flow as the PDF export but through ExportToRtf. The suggested name ends in .docx,
        /// while the content written is RTF markup.
        /// </summary>
        private void ExportActiveToWord()
        {
            if (string.IsNullOrEmpty(_activeFilePath) || _documentEditor == null)
            {
                System.Windows.MessageBox.Show("Lütfen önce bir belge açın.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Word Belgeleri|*.docx",
                FileName = Path.GetFileNameWithoutExtension(_activeFilePath) + ".docx",
                Title = "Word Olarak Kaydet"
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    SetStatusText("Word belgesine dönüştürülüyor...");
                    Log("Word Dışa Aktarma: " + dialog.FileName);
                    ExportToRtf(_documentEditor.Text, dialog.FileName);
                    SetStatusText("Belge başarıyla Word formatına dönüştürüldü.");
                    Log("Dönüşüm Başarılı: " + dialog.FileName);
                    System.Windows.MessageBox.Show("UDF belgesi başarıyla Word formatına dönüştürüldü!", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Dönüştürme sırasında hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Same flow again, but it writes the editor text directly without any conversion.
        /// </summary>
        private void ExportActiveToTxt()
        {
            if (string.IsNullOrEmpty(_activeFilePath) || _documentEditor == null)
            {
                System.Windows.MessageBox.Show("Lütfen önce bir belge açın.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Düz Metin|*.txt",
                FileName = Path.GetFileNameWithoutExtension(_activeFilePath) + ".txt",
                Title = "Metin Olarak Kaydet"
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    SetStatusText("Metin olarak kaydediliyor...");
                    Log("Metin Dışa Aktarma: " + dialog.FileName);
                    // The only single-file export written as UTF-8. The PDF and RTF writers use
                    // Windows-1254.
                    File.WriteAllText(dialog.FileName, _documentEditor.Text, Encoding.UTF8);
                    SetStatusText("Belge başarıyla metin dosyası olarak kaydedildi.");
                    Log("Dışa Aktarma Başarılı: " + dialog.FileName);
                    System.Windows.MessageBox.Show("UDF belgesi başarıyla düz metin olarak kaydedildi!", "Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Kaydetme sırasında hata oluştu: " + ex.Message, "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Multiselect lets several documents be queued at once. Each path is added unless the same
        /// string is already queued, and the list is redrawn once after all paths are added.
        /// </summary>
        private void OpenBatchFilesDialog()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "UDF Belgeleri|*.udf",
                Multiselect = true,
                Title = "Toplu Dönüştürülecek UDF Belgelerini Seçin"
            };

            if (dialog.ShowDialog() == true)
            {
                foreach (string path in dialog.FileNames)
                {
                    if (!_batchFiles.Contains(path))
                    {
                        _batchFiles.Add(path);
                    }
                }
                RefreshBatchList();
            }
        }

        /// <summary>
        /// Mirrors _batchFiles into the list box. It does nothing before the batch view exists.
        /// </summary>
        private void RefreshBatchList()
        {
            if (_batchFilesList == null) return;
            _batchFilesList.Items.Clear();
            foreach (string path in _batchFiles)
            {
                _batchFilesList.Items.Add(path);
            }
        }

        /// <summary>
        /// Empties the queue. A run that is already going keeps converting its own snapshot.
        /// </summary>
        private void ClearBatchList()
        {
            _batchFiles.Clear();
            RefreshBatchList();
            AppendBatchLog("Dosya listesi temizlendi.");
        }

        /// <summary>
        /// Writes the chosen folder into the text box. The run reads the box, so a typed path works
        /// just as well.
        /// </summary>
        private void SelectBatchOutputDir()
        {
            Microsoft.Win32.OpenFolderDialog dialog = new Microsoft.Win32.OpenFolderDialog
            {
                Title = "Kayıt Hedef Klasörünü Seçin"
            };

            if (dialog.ShowDialog() == true)
            {
                if (_batchOutputDirInput != null)
                {
                    _batchOutputDirInput.Text = dialog.FolderName;
                }
            }
        }

        /// <summary>
        /// May be called from the worker thread. Off the UI thread it reposts itself through the
        /// Dispatcher and returns at once, so the worker never waits for the log line to be drawn.
        /// </summary>
        private void AppendBatchLog(string msg)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => AppendBatchLog(msg)));
                return;
            }

            if (_batchLogBox != null)
            {
                // Each entry is prefixed with the current local time in 24-hour HH:mm:ss form and
                // ends with a newline, and the box scrolls so the newest entry is visible.
                _batchLogBox.AppendText($"[{DateTime.Now:HH:mm:ss}] {msg}{Environment.NewLine}");
                _batchLogBox.ScrollToEnd();
            }
        }

        /// <summary>
        /// Validates the queue, the format and the output folder. It then converts a snapshot of
        /// the queue one document at a time on a worker thread, logging each step and counting
        /// successes and failures, and finally reports the totals. A failure in one document is
        /// logged and counted, and the loop moves on to the next.
        /// </summary>
        private async Task RunBatchConversionAsync()
        {
            // The status bar already tells that a run is going on.
            if (_batchRunning) return;

            // These checks run before _batchRunning is set, so an early return leaves the flag
            // false and the next click can start a run.
            if (_batchFiles.Count == 0)
            {
                System.Windows.MessageBox.Show("Lütfen dönüştürülecek UDF dosyalarını seçin.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (_batchFormatCombo == null || _batchOutputDirInput == null) return;

            var selectedItem = _batchFormatCombo.SelectedItem as System.Windows.Controls.ComboBoxItem;
            // Tag carries pdf, docx or txt from the combo items, and pdf is used when no item is
            // selected.
            string format = selectedItem?.Tag?.ToString() ?? "pdf";
            // Leading and trailing spaces are trimmed before the folder check.
            string outputDir = _batchOutputDirInput.Text.Trim();

            // A path that names a file rather than a folder also fails Directory.Exists and gets
            // the same warning.
            if (string.IsNullOrEmpty(outputDir) || !Directory.Exists(outputDir))
            {
                System.Windows.MessageBox.Show("Lütfen geçerli bir hedef klasör seçin.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            SetStatusText("Toplu dönüştürme yapılıyor...");
            AppendBatchLog($"Toplu dönüştürme başladı. Format: {format.ToUpper()}, Hedef: {outputDir}");
            Log($"Toplu dönüştürme başladı: {_batchFiles.Count} dosya, Format: {format}");

            int successCount = 0;
            int failCount = 0;

            // The loop runs on a worker thread, so every log call marshals to the UI. The counters
            // are read only after the await, once the loop has finished. It walks a copy of the
            // queue, which the user may add to or clear meanwhile.
            _batchRunning = true;
            string[] files = _batchFiles.ToArray();
            await Task.Run(() =>
            {
                foreach (string udfPath in files)
                {
                    try
                    {
                        AppendBatchLog($"Okunuyor: {Path.GetFileName(udfPath)}");
                        // ExtractTextFromUdf reads only its argument, so calling it off the UI
                        // thread touches no control.
                        string text = ExtractTextFromUdf(udfPath);
                        // A failed read is not written out as if it were the document.
                        if (text.StartsWith("[Hata:")) throw new InvalidDataException(text);

                        // For example, a queued in\report.udf with the docx format becomes
                        // report.docx inside the output folder.
                        string outputName = Path.GetFileNameWithoutExtension(udfPath) + "." + format;
                        string outputPath = Path.Combine(outputDir, outputName);

                        AppendBatchLog($"Dönüştürülüyor -> {outputName}");
                        // The Tag string must match exactly. Anything other than pdf or docx is
                        // written as UTF-8 text.
                        if (format == "pdf")
                        {
                            ExportToPdf(text, outputPath);
                        }
                        else if (format == "docx")
                        {
                            ExportToRtf(text, outputPath);
                        }
                        else
                        {
                            // The txt branch writes UTF-8, the same encoding as the viewer's text
                            // export.
                            File.WriteAllText(outputPath, text, Encoding.UTF8);
                        }

                        AppendBatchLog($"✔ Başarılı: {outputName}");
                        // Counted only when no exception was thrown.
                        successCount++;
                    }
                    catch (Exception ex)
                    {
                        // For a failed read, ex.Message is the full [Hata: text from
                        // ExtractTextFromUdf.
                        AppendBatchLog($"❌ Hata ({Path.GetFileName(udfPath)}): {ex.Message}");
                        failCount++;
                    }
                }
            });
            // Reset after the await. Errors inside the loop are caught per document, so the await
            // returns normally after the last one.
            _batchRunning = false;

            SetStatusText("Toplu dönüştürme tamamlandı.");
            // Each document increments exactly one of the two counters, so the totals add up to
            // the snapshot's size.
            AppendBatchLog($"İşlem tamamlandı. Başarılı: {successCount}, Başarısız: {failCount}");
            System.Windows.MessageBox.Show($"Dönüştürme tamamlandı!\n\nBaşarılı: {successCount}\nBaşarısız: {failCount}", "İşlem Tamamlandı", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Returns a new Border on every call, because a WPF element can have only one parent.
        /// Callers set its Child and add it where they need it.
        /// </summary>
        private System.Windows.Controls.Border CreateCard()
        {
            return new System.Windows.Controls.Border
            {
                Background = ParseBrush("#111827"),
                BorderBrush = ParseBrush("#1E293B"),
                BorderThickness = new Thickness(1),
                CornerRadius = new System.Windows.CornerRadius(8),
                Padding = new Thickness(18),
                Margin = new Thickness(0, 0, 0, 12)
            };
        }

        /// <summary>
        /// Adds a label above an indented value and returns the value block for later updates. The
        /// label itself is not kept.
        /// </summary>
        private System.Windows.Controls.TextBlock AddDetailRow(System.Windows.Controls.StackPanel parent, string label, string defaultValue)
        {
            System.Windows.Controls.TextBlock lbl = new System.Windows.Controls.TextBlock
            {
                Text = label,
                Foreground = ParseBrush("#94A3B8"),
                FontWeight = System.Windows.FontWeights.SemiBold,
                Margin = new Thickness(0, 4, 0, 2)
            };
            System.Windows.Controls.TextBlock val = new System.Windows.Controls.TextBlock
            {
                Text = defaultValue,
                Foreground = System.Windows.Media.Brushes.White,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(10, 0, 0, 8),
                TextWrapping = System.Windows.TextWrapping.Wrap
            };

            System.Windows.Controls.StackPanel row = new System.Windows.Controls.StackPanel();
            row.Children.Add(lbl);
            row.Children.Add(val);
            parent.Children.Add(row);
            return val;
        }

        /// <summary>
        /// Parses a color string through BrushConverter. A string it cannot parse yields a brush of
        /// RGB 13, 148, 136, the same color as the #0D9488 accent string in BuildDefinition.
        /// </summary>
        private static System.Windows.Media.Brush ParseBrush(string hex)
        {
            try
            {
                return (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(hex);
            }
            catch
            {
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(13, 148, 136));
            }
        }
    }
}
