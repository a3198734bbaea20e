/*
 * Drives the main window of an electronic flight bag. It loads a dispatched flight through
 * DispatchConnection, then lets the user page through the plan text, plan images, loadsheet,
 * NavdataPro charts, a PDF library, simulator service controls sent over a PSXSocket, and Twitch
 * or Discord chat. Each top-level menu handler sets activePage, calls UpdateMenuButtons, rebuilds
 * LeftStackPanel with generated buttons whose Name encodes what they select, then shows one
 * content host and hides the others. Handlers for service events marshal UI work through the
 * application Dispatcher, since those events can be raised from worker threads such as the task
 * that runs LoadFlightData. Page indices and selection enums held in fields are the shared state
 * every redraw reads, so a handler must update them before calling the draw methods.
 */
using FontAwesome.WPF;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using TwitchLib.Client.Enums;
using TwitchLib.Client.Events;
using TwitchLib.Client.Models;

namespace PSX.NET.EFB.Windows
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Which top-level page is shown. The enum default is FlightPlan, and UpdateMenuButtons,
        /// DarkMode_MouseButtonDown and TwitchChat_IncomingChatMessage all branch on it.
        /// </summary>
        private MainWindow.ActivePage activePage;

        /// <summary>
        /// Chooses between Twitch text and the embedded Discord window on the chat page. It starts
        /// as twitch, the enum's first value.
        /// </summary>
        private MainWindow.ChatSelected chatSelected;

        /// <summary>
        /// Index into dispatchConnection.PlanHTMLPages of the plan page being shown. It is reset to
        /// 0 after every successful load and set from the clicked button's Name in
        /// Textblock_MouseDown.
        /// </summary>
        private int flightPlanCurrentPage;

        /// <summary>
        /// Content TextBlocks take their colours when they are created, so flipping this flag only
        /// changes existing text after the active page is redrawn.
        /// </summary>
        private bool DarkMode;

        /// <summary>
        /// Set by LoadFlightPlan and cleared by DispatchConnection_Failed or
        /// DispatchConnection_LoadingComplete. While it is true, further load requests are ignored,
        /// so only one LoadFlightData runs at a time.
        /// </summary>
        private bool LoadingInProgress;

        /// <summary>
        /// Index into dispatchConnection.PlanImages and PlanImagesDescriptions of the image shown.
        /// It is reset to 0 on each successful load.
        /// </summary>
        private int imagesCurrentPage;

        /// <summary>
        /// Library document selection. It starts as deptBrief, the first enum value, and is changed
        /// only by LibraryButton_MouseLeftButtonDown.
        /// </summary>
        private MainWindow.LibrarySelected librarySelected;

        /// <summary>
        /// Chart-browser state. As a field it starts as Dept (value 0), not Menu, until
        /// DispatchConnection_LoadingComplete sets Menu.
        /// </summary>
        private MainWindow.LidoSelected lidoSelected;

        /// <summary>
        /// Static so the twitchChat field initializer can pass it. It is loaded in the constructor
        /// and saved when the window closes.
        /// </summary>
        private static Settings settings = new Settings();

        /// <summary>
        /// Index into chartsList of the chart in view. It is reset to 0 on load and when BACK is
        /// pressed, so a newly opened catalogue starts at its first chart.
        /// </summary>
        private int selectedChartIndex;

        /// <summary>
        /// Popup shown when a flight load fails. Its PopUpClosed event starts another load attempt.
        /// </summary>
        private PopUp popUp = new PopUp();

        /// <summary>
        /// Connection to the simulator. It holds doorMode, PwrState, AirState, AutoMan, Towing and
        /// pbDir, which the Sim Control page reads and the button handlers also write.
        /// </summary>
        private PSXSocket psxSocket = new PSXSocket();

        /// <summary>
        /// Loader of the dispatched flight. Its plan pages, images, loadsheet, ICAO codes and
        /// flight number feed every page except Sim Control.
        /// </summary>
        private DispatchConnection dispatchConnection = new DispatchConnection();

        /// <summary>
        /// Chart source whose Dept, Dest and Other catalogues feed the LIDO page.
        /// PopulateLIDOChartContent loads the image from temp\&lt;CHART_ID&gt;.jpg for the same id
        /// that is passed to DownloadChart.
        /// </summary>
        private NavdataProCharts navdataPro = new NavdataProCharts();

        /// <summary>
        /// Field initializers run before the constructor body, so this receives the shared settings
        /// object before settings.LoadConfig has run.
        /// </summary>
        private TwitchChat twitchChat = new TwitchChat(settings);

        private MainWindow.SimControlSelected simControlSelected;

        /// <summary>
        /// One TextBlock reused for every Twitch redraw. DrawTwitchChatMainWindow clears and
        /// refills its Text each time.
        /// </summary>
        private System.Windows.Controls.TextBlock twitchData = new System.Windows.Controls.TextBlock();

        /// <summary>
        /// Reused host for plan images. PopulateImageContent places it into ImagesContent.
        /// </summary>
        private System.Windows.Controls.Image imageImage = new System.Windows.Controls.Image();

        /// <summary>
        /// Holds the cumulative chart rotation. Each rotate click adds plus or minus 90 degrees to
        /// its matrix, and the rotation stays on the reused Chartimage when the chart changes.
        /// </summary>
        private System.Windows.Media.MatrixTransform matrixTransform = new System.Windows.Media.MatrixTransform();

        /// <summary>
        /// Points at one of navdataPro's catalogues; the assignment copies the reference, not the
        /// array. Each entry is read for chart_id, chart_name and chart_type.
        /// </summary>
        private Newtonsoft.Json.Linq.JArray chartsList = new JArray();

        /// <summary>
        /// Reused chart image whose Width is the zoom level. PopulateLIDOChartContent resets the
        /// width to 1100 each time a chart is shown.
        /// </summary>
        private System.Windows.Controls.Image Chartimage = new System.Windows.Controls.Image();

        /// <summary>
        /// Created once and inserted into LeftStackPanel when OTHER is clicked. Tb_KeyDown clears
        /// it after a code is accepted.
        /// </summary>
        private System.Windows.Controls.TextBox enterIcaoBox = new System.Windows.Controls.TextBox();

        /// <summary>
        /// Last ICAO code entered for the Other catalogue, upper-cased. The initial text is only a
        /// prompt.
        /// </summary>
        private string selectedOtherICAO = "<Enter ICAO>";

        /// <summary>
        /// Moves, resizes or hides the external PSX, Vatspy and Discord windows so they sit over
        /// the content area to the right of the left panel.
        /// </summary>
        private WindowManager windowManager = new WindowManager();

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// Wires every service event to its handler, starts the simulator socket, builds the XAML
        /// tree and starts the first flight load. The main grid stays hidden until that load
        /// reports success.
        /// </summary>
        public MainWindow()
        {
            // Must run before psxSocket.Start below, which reads psxIP, psxPort and clientName
            // from these settings.
            settings.LoadConfig();
            // Handlers are attached before any load or connection is started, so neither a failure
            // nor a completion can be missed.
            dispatchConnection.Failed += new DispatchConnection.Notify(DispatchConnection_Failed);
            dispatchConnection.LoadingComplete += new DispatchConnection.Notify(DispatchConnection_LoadingComplete);
            navdataPro.LoadingComplete += new NavdataProCharts.Notify(NavDataProConnection_LoadingComplete);
            psxSocket.UIUpdate += new PSXSocket.Notify(PsxSocket_UIUpdate);
            twitchChat.IncomingChatMessage += new TwitchChat.Notify(TwitchChat_IncomingChatMessage);
            popUp.PopUpClosed += new PopUp.Notify(PopUp_PopUpClosed);
            psxSocket.Start(settings.psxIP, settings.psxPort, settings.clientName);
            this.InitializeComponent();
            // On primary screens narrower than 1600 device-independent units, the window is
            // maximised without a border. Wider screens keep the size set in XAML.
            if (System.Windows.SystemParameters.PrimaryScreenWidth < 1600)
            {
                base.WindowState = System.Windows.WindowState.Maximized;
                base.WindowStyle = System.Windows.WindowStyle.None;
            }
            // Must follow InitializeComponent, because LoadFlightPlan immediately hides MainGrid.
            this.LoadFlightPlan();
        }

        /// <summary>
        /// Fires when the failure popup closes, so closing it retries the load. LoadFlightPlan
        /// ignores the call if a load is already running.
        /// </summary>
        private void PopUp_PopUpClosed()
        {
            this.LoadFlightPlan();
        }

        /// <summary>
        /// Runs when the flight load fails. The main grid is hidden, the popup is placed over this
        /// window's current bounds, and the guard is then cleared so the popup's close can start a
        /// new attempt.
        /// </summary>
        private void DispatchConnection_Failed()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() => { MainGrid.Visibility = Visibility.Hidden; });
            System.Windows.Application.Current.Dispatcher.Invoke(() => { popUp.ShowPopUp(this.Left, this.Top, this.Width, this.Height); });
            // If this stayed true, the retry started by PopUp_PopUpClosed would be ignored and the
            // window would stay hidden.
            this.LoadingInProgress = false;
        }

        /// <summary>
        /// Marking boundary feedback as handled stops WPF from shifting the whole window when a
        /// touch pan reaches the end of a scroll viewer.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// On a successful load, resets all page indices, draws plan page 0 with its button list,
        /// reveals the grid and starts a background fetch of the departure and destination chart
        /// catalogues. The null third argument means no Other airport has been entered yet.
        /// </summary>
        private void DispatchConnection_LoadingComplete()
        {
            // These two fields are set outside the Dispatcher call. LIDO starts at its menu for
            // every newly loaded flight.
            this.activePage = MainWindow.ActivePage.FlightPlan;
            this.lidoSelected = MainWindow.LidoSelected.Menu;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                this.PopulateInfoPanel();
                this.flightPlanCurrentPage = 0;
                this.imagesCurrentPage = 0;
                this.selectedChartIndex = 0;
                this.PopulatePlanStackPanel();
                // Requires at least one plan page, because PlanHTMLPages[0] is indexed directly.
                System.String planOnly = ReturnPlanTextOnly(dispatchConnection.PlanHTMLPages[flightPlanCurrentPage]);
                this.PopulateFlightPlanContent(planOnly);
                this.MainGrid.Visibility = System.Windows.Visibility.Visible;
                this.UpdateMenuButtons();
            });
            // Runs on a worker task so the UI does not wait for chart catalogues. navdataPro's
            // LoadingComplete event, handled by NavDataProConnection_LoadingComplete, is the hook
            // for redrawing the chart area.
            System.Threading.Tasks.Task.Factory.StartNew(() => { this.navdataPro.PopulateChartData(this.dispatchConnection.OriginICAO, this.dispatchConnection.DestinationICAO, null, settings.appKey, settings.NavDataProEmail, settings.NavdataProSerial); });
            // Shows the executing assembly's version as Major.Minor.Build.Revision, for example
            // 1.2.0.0.
            System.Windows.Application.Current.Dispatcher.Invoke(() => { VersionInfo.Text = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); });
            // Cleared only after the synchronous Invoke above has drawn the page, so a refresh
            // click cannot start another load mid-draw.
            this.LoadingInProgress = false;
        }

        /// <summary>
        /// Persists settings on close and also closes the separate popup window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            settings.SaveConfig();
            popUp.Close();
        }

        /// <summary>
        /// Renders the chat page. For twitch it shows TwitchViewer with every stored message in one
        /// wrapped Consolas TextBlock, coloured for the current mode, and scrolls to the newest
        /// line. Independently, it either fits the Discord window into the content area or hides
        /// it.
        /// </summary>
        private void DrawTwitchChatMainWindow()
        {
            if (this.chatSelected == MainWindow.ChatSelected.twitch)
            {
                this.ContentSection.Visibility = System.Windows.Visibility.Hidden;
                this.ChartDisplay.Visibility = System.Windows.Visibility.Hidden;
                this.SimFreezesPage.Visibility = System.Windows.Visibility.Hidden;
                this.SimServicesPage.Visibility = System.Windows.Visibility.Hidden;
                this.ImagesContent.Visibility = System.Windows.Visibility.Hidden;
                this.TwitchViewer.Visibility = System.Windows.Visibility.Visible;
                this.pdfWebViewer.Visibility = System.Windows.Visibility.Hidden;
                // Text is rebuilt from scratch on each redraw, so the loop below always writes the
                // full message list.
                this.twitchData.Text = "";
                if (this.DarkMode)
                {
                    this.twitchData.Foreground = System.Windows.Media.Brushes.White;
                    this.twitchData.Background = System.Windows.Media.Brushes.Black;
                    this.ContentSection.Foreground = System.Windows.Media.Brushes.White;
                    this.ContentSection.Background = System.Windows.Media.Brushes.Black;
                }
                else
                {
                    this.twitchData.Foreground = System.Windows.Media.Brushes.Black;
                    this.twitchData.Background = System.Windows.Media.Brushes.White;
                    this.ContentSection.Foreground = System.Windows.Media.Brushes.Black;
                    this.ContentSection.Background = System.Windows.Media.Brushes.White;
                }
                // Consolas at size 20 matches the plan and loadsheet text pages.
                this.twitchData.FontFamily = new System.Windows.Media.FontFamily("Consolas");
                this.twitchData.FontSize = 20;
                this.TwitchViewer.Content = this.twitchData;
                this.twitchData.Margin = new System.Windows.Thickness(10, 5, 5, 5);
                this.twitchData.TextWrapping = System.Windows.TextWrapping.Wrap;
                foreach (System.String message in twitchChat.chatMessages)
                {
                    // Each line is stamped with the time of this redraw in HH:mm, not with a time
                    // stored for the message. For example, every line drawn at 14:05 starts with
                    // "[14:05] ".
                    this.twitchData.Text = this.twitchData.Text + "[" + System.DateTime.Now.ToString("HH:mm") + "] " + message + "\n";
                }
                
                // Runs after the text is set, so the view lands on the latest message.
                TwitchViewer.ScrollToBottom();
            }
            if (chatSelected == MainWindow.ChatSelected.discord)
            {
                // The rectangle is the content area to the right of the left panel: x = Left +
                // panel width, width = Width − panel width, height = Height − menu bar height −
                // 17. For example, Left 100, Top 50, panel 224, Width 1280, Height 800 and menu
                // bar 60 give (324, 50, 1056, 723).
                windowManager.FindAndResizeDiscordWindow(System.Convert.ToInt32(Left + LeftStackPanel.Width), System.Convert.ToInt32(Top), System.Convert.ToInt32(Width - LeftStackPanel.Width), System.Convert.ToInt32(Height - MenuBar.ActualHeight - 17));
            }
            else
            {
                // Receives the same rectangle as the show call. The Discord window is hidden
                // whenever twitch is selected.
                windowManager.HideDiscordWindow(System.Convert.ToInt32(Left + LeftStackPanel.Width), System.Convert.ToInt32(Top), System.Convert.ToInt32(Width - LeftStackPanel.Width), System.Convert.ToInt32(Height - MenuBar.ActualHeight - 17));
            }
        }

        /// <summary>
        /// Called for each new Twitch message. It redraws the full chat page only while that page
        /// is open, then fills the four mini-chat labels with the last four messages, oldest in
        /// MiniChatMessage1.
        /// </summary>
        private void TwitchChat_IncomingChatMessage()
        {
            if (this.activePage == MainWindow.ActivePage.TwitchChat)
            {
                // Marshalled to the UI thread, as the mini labels below are, so the handler works
                // whichever thread raises the event.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    DrawTwitchChatMainWindow();
                });
            }

            // With fewer messages than a label's offset, the index goes negative and the exception
            // is swallowed by the empty catch, so that label keeps its old content. With two
            // messages, only labels 3 and 4 change.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Count − 4 is the fourth-newest message. With 10 messages, labels 1 to 4 show
                    // indices 6, 7, 8 and 9.
                    MiniChatMessage1.Content = twitchChat.chatMessages[twitchChat.chatMessages.Count - 4];
                }
                catch { }
            });
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    MiniChatMessage2.Content = twitchChat.chatMessages[twitchChat.chatMessages.Count - 3];
                }
                catch { }
            });
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    MiniChatMessage3.Content = twitchChat.chatMessages[twitchChat.chatMessages.Count - 2];
                }
                catch { }
            });
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    MiniChatMessage4.Content = twitchChat.chatMessages[twitchChat.chatMessages.Count - 1];
                }
                catch { }
            });
        }

        /// <summary>
        /// Hides the main grid and starts LoadFlightData on a worker task. The outcome comes back
        /// through DispatchConnection_Failed or DispatchConnection_LoadingComplete, and both clear
        /// LoadingInProgress.
        /// </summary>
        private void LoadFlightPlan()
        {
            // Repeated requests during a load, from the refresh button or the popup closing,
            // return without effect.
            if (!this.LoadingInProgress)
            {
                this.MainGrid.Visibility = System.Windows.Visibility.Hidden;
                this.LoadingInProgress = true;
                System.Threading.Tasks.Task.Factory.StartNew(delegate ()
                {
                    // Runs off the UI thread so the window stays responsive while the flight data
                    // is fetched.
                    this.dispatchConnection.LoadFlightData("efb.user@example.com");
                });
            }
        }

        /// <summary>
        /// Strips the bookmark header: everything up to and including the first "--&gt;" is
        /// dropped, then page-break h2 opening tags are removed. For "&lt;!--BKMK///Route
        /// --&gt;PLAN", "--&gt;" is at 20, start is 23 and the length is Length − 23, leaving
        /// "PLAN". With no "--&gt;", IndexOf gives −1 and start is 2, so only the first two
        /// characters are dropped.
        /// </summary>
        private System.String ReturnPlanTextOnly(System.String plan)
        {
            int start = plan.IndexOf("-->") + 3;
            int end = plan.Length - start;
            System.String planOnly = plan.Substring(start, end);
            // Only this exact opening-tag string is removed. Any other markup in the page stays in
            // the returned text.
            planOnly = planOnly.Replace("<h2 style=\"page-break-after: always;\">", "");
            return planOnly;
        }

        /// <summary>
        /// Shows plan text as plain text in a new Consolas TextBlock inside ContentSection and
        /// hides every other content host. The colours come from DarkMode at creation time.
        /// </summary>
        private void PopulateFlightPlanContent(System.String plan)
        {
            this.ContentSection.Visibility = System.Windows.Visibility.Visible;
            this.ImagesContent.Visibility = System.Windows.Visibility.Hidden;
            this.ChartDisplay.Visibility = System.Windows.Visibility.Hidden;
            this.SimFreezesPage.Visibility = System.Windows.Visibility.Hidden;
            this.SimServicesPage.Visibility = System.Windows.Visibility.Hidden;
            this.TwitchViewer.Visibility = System.Windows.Visibility.Hidden;
            this.pdfWebViewer.Visibility = System.Windows.Visibility.Hidden;
            System.Windows.Controls.TextBlock content = new System.Windows.Controls.TextBlock();
            if (this.DarkMode)
            {
                content.Foreground = System.Windows.Media.Brushes.White;
                content.Background = System.Windows.Media.Brushes.Black;
            }
            else
            {
                content.Foreground = System.Windows.Media.Brushes.Black;
                content.Background = System.Windows.Media.Brushes.White;
            }
            content.FontFamily = new System.Windows.Media.FontFamily("Consolas");
            content.FontSize = 20;
            // A new TextBlock replaces the old one on every call, so nothing from a previous page
            // or colour mode carries over.
            this.ContentSection.Content = content;
            content.Margin = new System.Windows.Thickness(10, 5, 5, 5);
            content.Text = plan;
        }

        /// <summary>
        /// Rebuilds the left panel with one button per plan page. Each label's Name is
        /// "LeftButtons" plus its index, so Textblock_MouseDown can recover the clicked page. The
        /// page at flightPlanCurrentPage is drawn on darker grey with white text.
        /// </summary>
        private void PopulatePlanStackPanel()
        {
            // Cleared first, because every page shares LeftStackPanel and each page redraws its
            // own list.
            this.LeftStackPanel.Children.Clear();
            int index = 0;
            foreach (System.String htmlPage in dispatchConnection.PlanHTMLPages)
            {
                System.Windows.Controls.Border borderContent = new System.Windows.Controls.Border();
                borderContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(221, 221, 221, 221));
                borderContent.Height = 50;
                borderContent.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                borderContent.Margin = new System.Windows.Thickness(3, 1, 3, 1);

                System.Windows.Controls.Label displayData = new System.Windows.Controls.Label();
                displayData.Name = "LeftButtons" + index.ToString();
                displayData.Height = 50;
                displayData.FontSize = 20;
                displayData.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                displayData.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                displayData.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                displayData.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                displayData.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Textblock_MouseDown);
                displayData.Width = 218;
                if (index == this.flightPlanCurrentPage)
                {
                    displayData.Foreground = System.Windows.Media.Brushes.White;
                    borderContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 153, 153, 153));
                }
                else
                {
                    displayData.Foreground = System.Windows.Media.Brushes.Black;
                    borderContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(221, 221, 221, 221));
                }
                // The title sits between "<!--BKMK///" (11 characters) and the first "-->", less
                // four characters. For "<!--BKMK///Route    -->", start is 11 and "-->" is at 20,
                // so the end is 16 and the title is "Route". A page without the marker gives
                // startLoc 10.
                int startLoc = htmlPage.IndexOf("<!--BKMK///") + 11;
                int endLoc = htmlPage.IndexOf("-->") - 4;
                System.String text = htmlPage.Substring(startLoc, endLoc - startLoc);
                displayData.Content = text;

                borderContent.Child = displayData;
                // Buttons are appended in page order, so a button's position matches the index in
                // its Name.
                this.LeftStackPanel.Children.Add( borderContent);
                index++;
            }
        }

        /// <summary>
        /// Parses the page index from the clicked label's Name, so "LeftButtons3" gives 3. It then
        /// shows that page and redraws the list so the highlight moves.
        /// </summary>
        private void Textblock_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.FrameworkElement senderElement = (e.Source as System.Windows.FrameworkElement);
            this.flightPlanCurrentPage = System.Convert.ToInt32(senderElement.Name.Replace("LeftButtons", ""));
            this.PopulateFlightPlanContent(this.ReturnPlanTextOnly(this.dispatchConnection.PlanHTMLPages[this.flightPlanCurrentPage]));
            this.PopulatePlanStackPanel();
        }

        /// <summary>
        /// Same layout as the plan list, but with one button per image description,
        /// imagesCurrentPage highlighted and clicks routed to ImagesText_MouseDown.
        /// </summary>
        private void PopulateImagesStackPanel()
        {
            this.LeftStackPanel.Children.Clear();
            int index = 0;
            foreach (System.String description in this.dispatchConnection.PlanImagesDescriptions)
            {
                System.Windows.Controls.Border borderContent = new System.Windows.Controls.Border();
                borderContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(221, 221, 221, 221));
                borderContent.Height = 50;
                borderContent.Margin = new System.Windows.Thickness(3, 1, 3, 1);
                borderContent.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                System.Windows.Controls.Label displayData = new System.Windows.Controls.Label();
                displayData.Name = "LeftButtons" + index.ToString();
                displayData.Height = 50;
                displayData.FontSize = 20;
                displayData.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                displayData.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                displayData.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                displayData.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                displayData.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.ImagesText_MouseDown);
                displayData.Width = 218;
                if (index == this.imagesCurrentPage)
                {
                    displayData.Foreground = System.Windows.Media.Brushes.White;
                    borderContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 153, 153, 153));
                }
                else
                {
                    displayData.Foreground = System.Windows.Media.Brushes.Black;
                    borderContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(221, 221, 221, 221));
                }
                // Descriptions are shown as given, without the 18-character truncation used by the
                // other button builders.
                displayData.Content = description;

                borderContent.Child = displayData;
                this.LeftStackPanel.Children.Add(borderContent);
                index++;
            }
        }

        /// <summary>
        /// Opens the Images page at the last viewed image. PlanImages must hold an entry at
        /// imagesCurrentPage.
        /// </summary>
        private void Images_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.activePage = MainWindow.ActivePage.Images;
            this.UpdateMenuButtons();
            this.PopulateImagesStackPanel();
            this.ContentSection.Content = null;
            this.PopulateImageContent(this.dispatchConnection.PlanImages[this.imagesCurrentPage]);
        }

        /// <summary>
        /// Loads the named file from the temp folder under the application base directory into the
        /// shared imageImage at width 750, and shows only ImagesContent.
        /// </summary>
        private void PopulateImageContent(System.String filename)
        {
            this.imageImage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(System.AppDomain.CurrentDomain.BaseDirectory + "\\temp\\" + filename, System.UriKind.Absolute));
            this.imageImage.Width = 750;
            this.ContentSection.Visibility = System.Windows.Visibility.Hidden;
            this.ChartDisplay.Visibility = System.Windows.Visibility.Hidden;
            this.SimFreezesPage.Visibility = System.Windows.Visibility.Hidden;
            this.SimServicesPage.Visibility = System.Windows.Visibility.Hidden;
            this.ImagesContent.Visibility = System.Windows.Visibility.Visible;
            this.TwitchViewer.Visibility = System.Windows.Visibility.Hidden;
            this.pdfWebViewer.Visibility = System.Windows.Visibility.Hidden;
            this.ImagesContent.Content = this.imageImage;
            // Only the surrounding grid colour follows the mode; the image itself is unchanged.
            if (this.DarkMode)
            {
                this.ImagesGridColor.Background = System.Windows.Media.Brushes.Black;
                return;
            }
            this.ImagesGridColor.Background = System.Windows.Media.Brushes.White;
        }

        /// <summary>
        /// Uses the same Name-parsing scheme as the plan list: "LeftButtons2" selects image 2, then
        /// the list and the image are redrawn.
        /// </summary>
        private void ImagesText_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.FrameworkElement senderElement = (e.Source as System.Windows.FrameworkElement);
            this.imagesCurrentPage = System.Convert.ToInt32(senderElement.Name.Replace("LeftButtons", ""));
            this.PopulateImagesStackPanel();
            this.PopulateImageContent(this.dispatchConnection.PlanImages[this.imagesCurrentPage]);
        }

        /// <summary>
        /// Fills the three header lines. For example, airline code "ABC" with flight number "123"
        /// shows "ABC123", and the departure time gets a trailing "z".
        /// </summary>
        private void PopulateInfoPanel()
        {
            this.InfoLine1.Text = settings.AirlineCode + this.dispatchConnection.FlightNumber;
            this.InfoLine2.Text = "STD: " + this.dispatchConnection.ScheduledDepatureTime + "z";
            this.InfoLine3.Text = this.dispatchConnection.OriginICAO + " - " + this.dispatchConnection.DestinationICAO;
        }

        /// <summary>
        /// Draws the five library buttons in a fixed order and highlights the one matching
        /// librarySelected. The second argument becomes the Name that
        /// LibraryButton_MouseLeftButtonDown compares.
        /// </summary>
        private void DrawLibraryStackPanel()
        {
            this.LeftStackPanel.Children.Clear();

            DrawLibraryStackButton("Dept Brief", "DeptBrief", this.librarySelected == MainWindow.LibrarySelected.deptBrief);
            DrawLibraryStackButton("Dest Brief", "DestBrief", this.librarySelected == MainWindow.LibrarySelected.arrBrief);
            DrawLibraryStackButton("FCOM", "FCOM", this.librarySelected == MainWindow.LibrarySelected.FCOM);
            DrawLibraryStackButton("MEL", "MEL", this.librarySelected == MainWindow.LibrarySelected.MEL);
            DrawLibraryStackButton("RIM", "RIM", this.librarySelected == MainWindow.LibrarySelected.RIM);
        }

        /// <summary>
        /// Builds one left-panel button. Labels longer than 18 characters are cut to 18 plus "..",
        /// so a 25-character title shows as 20 characters. Selected buttons get the darker grey
        /// border with white text.
        /// </summary>
        public void DrawLibraryStackButton(System.String text, System.String ButtonName, bool selected)
        {
            System.Windows.Controls.Border borderContent = new System.Windows.Controls.Border();
            borderContent.Height = 50;
            borderContent.Margin = new System.Windows.Thickness(3, 1, 3, 1);
            borderContent.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;

            System.Windows.Controls.Label displayData = new System.Windows.Controls.Label();
            displayData.Width = 218;
            displayData.Foreground = System.Windows.Media.Brushes.White;
            displayData.Height = 50;
            // The cut is applied before the text is assigned, so the full title is never shown on
            // the button.
            if (text.Length > 18)
            {
                text = text.Substring(0, 18) + "..";
            }
            displayData.FontSize = 20;
            displayData.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            displayData.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            displayData.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            displayData.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            displayData.Content = text;
            displayData.Name = ButtonName;
            displayData.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LibraryButton_MouseLeftButtonDown);
            if (selected)
            {
                displayData.Foreground = System.Windows.Media.Brushes.White;
                borderContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 153, 153, 153));
            }
            else
            {
                displayData.Foreground = System.Windows.Media.Brushes.Black;
                borderContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(221, 221, 221, 221));
            }
            borderContent.Child = displayData;
            this.LeftStackPanel.Children.Add(borderContent);

        }

        /// <summary>
        /// Maps the clicked button's Name to a LibrarySelected value; names that match nothing keep
        /// the current value. It then draws the document and redraws the list so the new highlight
        /// shows.
        /// </summary>
        private void LibraryButton_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.FrameworkElement senderElement = (e.Source as System.Windows.FrameworkElement);

            if (senderElement.Name == "DeptBrief")
            {
                librarySelected = LibrarySelected.deptBrief;
            }
            if (senderElement.Name == "DestBrief")
            {
                librarySelected = LibrarySelected.arrBrief;
            }
            if (senderElement.Name == "MEL")
            {
                librarySelected = LibrarySelected.MEL;
            }
            if (senderElement.Name == "FCOM")
            {
                librarySelected = LibrarySelected.FCOM;
            }
            if (senderElement.Name == "FlightBoard")
            {
                librarySelected = LibrarySelected.Flightboard;
            }
            if (senderElement.Name == "SceneryList")
            {
                librarySelected = LibrarySelected.SceneryList;
            }
            if (senderElement.Name == "RIM")
            {
                librarySelected = LibrarySelected.RIM;
            }
            this.DrawLibraryContent();
            this.DrawLibraryStackPanel();
        }

        /// <summary>
        /// Finds the briefing PDF for the origin or destination. It searches Documents\RIM under
        /// the working directory, including subfolders, for a path containing "&lt;ICAO&gt;.pdf",
        /// such as "EGLL.pdf" for origin EGLL. List.Find returns null when nothing matches;
        /// fullPath then ends in a backslash, File.Exists is false and the viewer is blanked.
        /// </summary>
        private void DrawDeptArrBrief(MainWindow.LibrarySelected librarySelected)
        {

            // GetFiles with a relative folder returns relative paths, which is why the working
            // directory is prefixed below. A missing folder makes GetFiles throw.
            List<System.String> list = Directory.GetFiles("Documents\\RIM", "*.pdf", SearchOption.AllDirectories).ToList<System.String>();
            System.String deptBrief = list.Find(delegate (System.String x)
            {
                return x.Contains(this.dispatchConnection.OriginICAO + ".pdf");
            });
            System.String destBrief = list.Find(delegate (System.String x)
            {
                return x.Contains(this.dispatchConnection.DestinationICAO + ".pdf");
            });
            // Any value other than deptBrief, including arrBrief, picks the destination briefing.
            System.String path = (librarySelected == MainWindow.LibrarySelected.deptBrief) ? deptBrief : destBrief;
            System.String fullPath = System.Environment.CurrentDirectory + "\\" + path;
            if (File.Exists(fullPath))
            {
                // The text after # is passed to the PDF viewer as open parameters. Here they turn
                // off the toolbar and the navigation pane.
                this.pdfWebViewer.Navigate(new System.Uri("file://" + fullPath + "#toolbar=0&navpanes=0"));
                this.pdfWebViewer.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            // A missing file leaves about:blank loaded; this path does not change the viewer's
            // visibility.
            this.pdfWebViewer.Navigate(new System.Uri("about:blank"));
        }

        /// <summary>
        /// Shows a fixed manual PDF from Documents\Manuals under the working directory, with the
        /// navigation pane turned on. A missing file blanks the viewer instead.
        /// </summary>
        private void DrawFCOM()
        {
            System.String fullPath = System.Environment.CurrentDirectory + "\\Documents\\Manuals\\BAW-B747-FCOM-4.pdf";
            if (File.Exists(fullPath))
            {
                this.pdfWebViewer.Navigate(new System.Uri("file://" + fullPath + "#toolbar=0&navpanes=1"));
                this.pdfWebViewer.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            this.pdfWebViewer.Navigate(new System.Uri("about:blank"));
        }
        /// <summary>
        /// Same pattern as DrawFCOM, for a different fixed file in Documents\Manuals.
        /// </summary>
        private void DrawMEL()
        {
            System.String fullPath = System.Environment.CurrentDirectory + "\\Documents\\Manuals\\BAW-B747-DDG.pdf";
            if (File.Exists(fullPath))
            {
                this.pdfWebViewer.Navigate(new System.Uri("file://" + fullPath + "#toolbar=0&navpanes=1"));
                this.pdfWebViewer.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            this.pdfWebViewer.Navigate(new System.Uri("about:blank"));
        }
        /// <summary>
        /// Same pattern as DrawFCOM, for a fixed route manual in Documents\RIM.
        /// </summary>
        private void DrawRIM()
        {
            System.String fullPath = System.Environment.CurrentDirectory + "\\Documents\\RIM\\SYVALIA Route Information Manual.pdf";
            if (File.Exists(fullPath))
            {
                this.pdfWebViewer.Navigate(new System.Uri("file://" + fullPath + "#toolbar=0&navpanes=1"));
                this.pdfWebViewer.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            this.pdfWebViewer.Navigate(new System.Uri("about:blank"));
        }
        /// <summary>
        /// Loads a web page instead of a local file, so no existence check applies.
        /// </summary>
        private void DrawFlightboard()
        {
            this.pdfWebViewer.Navigate(new System.Uri("http://flightboard.example"));
            this.pdfWebViewer.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Shows the library area. It hides the image, chart, sim and chat hosts, empties
        /// ContentSection, and lets the draw method matching librarySelected load its document into
        /// pdfWebViewer.
        /// </summary>
        private void DrawLibraryContent()
        {
            this.ContentSection.Visibility = System.Windows.Visibility.Visible;
            this.ImagesContent.Visibility = System.Windows.Visibility.Hidden;
            this.ChartDisplay.Visibility = System.Windows.Visibility.Hidden;
            this.SimFreezesPage.Visibility = System.Windows.Visibility.Hidden;
            this.SimServicesPage.Visibility = System.Windows.Visibility.Hidden;
            this.TwitchViewer.Visibility = System.Windows.Visibility.Hidden;
            this.ContentSection.Content = null;
            // Both briefings share one method, which picks origin or destination from the value
            // passed.
            if (this.librarySelected == LibrarySelected.deptBrief || this.librarySelected == LibrarySelected.arrBrief)
            {
                this.DrawDeptArrBrief(this.librarySelected);
            }
            if (this.librarySelected == LibrarySelected.FCOM)
            {
                this.DrawFCOM();
            }
            if (this.librarySelected == LibrarySelected.MEL)
            {
                this.DrawMEL();
            }
            if (this.librarySelected == LibrarySelected.Flightboard)
            {
                this.DrawFlightboard();
            }
            if (this.librarySelected == LibrarySelected.RIM)
            {
                this.DrawRIM();
            }
        }

        /// <summary>
        /// Rebuilds the LIDO list. In Menu it draws DEPT, DEST and OTHER, coloured as SID, STAR and
        /// IAC, and no switch case matches. For Dept, Dest, Other or Chart it draws BACK, points
        /// chartsList at the matching catalogue, requests the selected chart and draws one button
        /// per entry named "Chart_&lt;index&gt;".
        /// </summary>
        public void PopulateLIDOStackPanel()
        {
            this.LeftStackPanel.Children.Clear();
            // The menu must keep exactly these three buttons in this order, because the OTHER
            // handler removes the child at index 2.
            if (this.lidoSelected == MainWindow.LidoSelected.Menu)
            {
                this.DrawStackButton("Departure: " + this.dispatchConnection.OriginICAO, "DEPT", false, "SID");
                this.DrawStackButton("Arrival: " + this.dispatchConnection.DestinationICAO, "DEST", false, "STAR");
                this.DrawStackButton("Other: Select", "OTHER", false, "IAC");
            }
            switch (this.lidoSelected)
            {
                case MainWindow.LidoSelected.Dept:
                case MainWindow.LidoSelected.Other:
                case MainWindow.LidoSelected.Dest:
                case MainWindow.LidoSelected.Chart:
                    this.DrawStackButton("< BACK", "BACK", false, "");
                    // Chart picks no catalogue, so chartsList keeps the one chosen when DEPT, DEST
                    // or OTHER was clicked.
                    if (lidoSelected == LidoSelected.Other)
                    {
                        chartsList = navdataPro.chartsCatalogueOther;
                    }
                    if (lidoSelected == LidoSelected.Dept)
                    {
                        chartsList = navdataPro.chartsCatalogueDept;
                    }
                    if (lidoSelected == LidoSelected.Dest)
                    {
                        chartsList = navdataPro.chartsCatalogueDest;
                    }
                    try
                    {
                        // The selected chart is requested before the list is drawn. Any exception
                        // in this block, such as an empty catalogue, an index past its end or a
                        // missing field, goes to the catch below, which replaces the list with a
                        // four-line failure notice.
                        this.navdataPro.DownloadChart(chartsList[selectedChartIndex]["chart_id"].ToString().ToUpper());
                        for (int i = 0; i < chartsList.Count; i++)
                        {
                            if (selectedChartIndex == i)
                            {
                                // The highlighted entry gets white text; chart names and types are
                                // upper-cased before colour matching in DrawStackButton.
                                this.DrawStackButton(chartsList[i]["chart_name"].ToString().ToUpper(), "Chart_" + i.ToString(), true, chartsList[i]["chart_type"].ToString().ToUpper());
                            }
                            else
                            {
                                this.DrawStackButton(chartsList[i]["chart_name"].ToString().ToUpper(), "Chart_" + i.ToString(), false, chartsList[i]["chart_type"].ToString().ToUpper());
                            }
                        }
                    }
                    catch
                    {
                        // Each word is its own button with an empty Name and the default colour,
                        // so a click on one matches no branch of the handler.
                        this.DrawStackButton("FAILED", "", false, "");
                        this.DrawStackButton("CHECK", "", false, "");
                        this.DrawStackButton("AEROSOFT", "", false, "");
                        this.DrawStackButton("LOGIN", "", false, "");
                    }
                    return;
            }
        }

        /// <summary>
        /// Builds a LIDO list button whose background comes from chartType. Each recognised code
        /// maps to a fixed hex colour; anything else, including "", stays #DDDDDD. AOI charts also
        /// get "AOI " prefixed before truncation, so "AOI " plus a 16-character name makes 20
        /// characters and shows as its first 18 plus "..".
        /// </summary>
        public void DrawStackButton(System.String text, System.String ButtonName, bool selected, System.String chartType)
        {
            System.String colorStr = "#DDDDDD";
            if (chartType == "AFC")
            {
                colorStr = "#A2899C";
            }
            if (chartType == "AGC" || chartType == "APC")
            {
                colorStr = "#E7B89A";
            }
            if (chartType == "AOI")
            {
                colorStr = "#D2D2D0";
                text = "AOI " + text;
            }
            if (chartType == "IAC")
            {
                colorStr = "#86BEE3";
            }
            if (chartType == "MRC")
            {
                colorStr = "#C4E0F5";
            }
            if (chartType == "ODEP")
            {
                colorStr = "#CBE6B5";
            }
            if (chartType == "SID")
            {
                colorStr = "#8DC85E";
            }
            if (chartType == "SIDPT")
            {
                colorStr = "#B1B1AF";
            }
            if (chartType == "STAR")
            {
                colorStr = "#E3B061";
            }
            System.Windows.Controls.Border borderContent = new System.Windows.Controls.Border();
            borderContent.Height = 50;
            borderContent.Margin = new System.Windows.Thickness(3, 1, 3, 1);
            borderContent.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;

            System.Windows.Controls.Label displayData = new System.Windows.Controls.Label();
            displayData.Width = 218;
            displayData.Foreground = System.Windows.Media.Brushes.White;
            displayData.Height = 50;
            if (text.Length > 18)
            {
                text = text.Substring(0, 18) + "..";
            }
            displayData.FontSize = 20;
            displayData.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            displayData.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            displayData.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            displayData.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            displayData.Content = text;
            displayData.Name = ButtonName;
            displayData.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.LIDOTextblock_MouseLeftButtonDown);
            // The colour goes on the label itself, not the border, so the selected state shows
            // only as white text instead of black.
            displayData.Background = new SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString(colorStr)));
            if (selected)
            {
                displayData.Foreground = System.Windows.Media.Brushes.White;
            }
            else
            {
                displayData.Foreground = System.Windows.Media.Brushes.Black;
            }
            borderContent.Child = displayData;
            this.LeftStackPanel.Children.Add(borderContent);
            
        }

        /// <summary>
        /// Shows ChartDisplay and hides the other hosts. At the menu it stops there; otherwise it
        /// loads temp\&lt;CHART_ID&gt;.jpg under the base directory for the selected entry at width
        /// 1100.
        /// </summary>
        private void PopulateLIDOChartContent()
        {
            this.ContentSection.Visibility = System.Windows.Visibility.Hidden;
            this.ImagesContent.Visibility = System.Windows.Visibility.Hidden;
            this.ChartDisplay.Visibility = System.Windows.Visibility.Visible;
            this.SimFreezesPage.Visibility = System.Windows.Visibility.Hidden;
            this.SimServicesPage.Visibility = System.Windows.Visibility.Hidden;
            this.TwitchViewer.Visibility = System.Windows.Visibility.Hidden;
            this.pdfWebViewer.Visibility = System.Windows.Visibility.Hidden;
            // At the menu ChartDisplay stays visible, but nothing new is loaded into it.
            if (this.lidoSelected == MainWindow.LidoSelected.Menu)
            {
                this.ContentSection.Content = null;
                return;
            }
            // The file name must match the id passed to DownloadChart, which is upper-cased the
            // same way.
            this.Chartimage.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(System.AppDomain.CurrentDomain.BaseDirectory + "\\temp\\" + chartsList[selectedChartIndex]["chart_id"].ToString().ToUpper() + ".jpg"));
            this.Chartimage.Width = 1100;
            this.ChartDisplay.Content = this.Chartimage;
            if (this.DarkMode)
            {
                this.ImagesGridColor.Background = System.Windows.Media.Brushes.Black;
                return;
            }
            this.ImagesGridColor.Background = System.Windows.Media.Brushes.White;
        }

        /// <summary>
        /// Redraws the chart area when navdataPro reports that loading has finished.
        /// </summary>
        private void NavDataProConnection_LoadingComplete()
        {
            this.PopulateLIDOChartContent();
        }

        /// <summary>
        /// Acts on the clicked button's Name. Chart_&lt;n&gt; selects chart n and requests it, DEPT
        /// and DEST open those catalogues, OTHER swaps the third button for the ICAO box, and BACK
        /// returns to the menu, clearing the chart and the index.
        /// </summary>
        private void LIDOTextblock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.FrameworkElement senderElement = (e.Source as System.Windows.FrameworkElement);
            // Checked with Contains, so any Name holding "Chart" is treated as a chart button;
            // "Chart_12" gives index 12.
            if (senderElement.Name.Contains("Chart"))
            {
                this.lidoSelected = MainWindow.LidoSelected.Chart;
                this.selectedChartIndex = System.Convert.ToInt32(senderElement.Name.Replace("Chart_", ""));
                this.navdataPro.DownloadChart(chartsList[selectedChartIndex]["chart_id"].ToString().ToUpper());
                this.PopulateLIDOStackPanel();
            }
            if (senderElement.Name == "DEPT")
            {
                this.lidoSelected = MainWindow.LidoSelected.Dept;
                this.PopulateLIDOStackPanel();
            }
            if (senderElement.Name == "DEST")
            {
                this.lidoSelected = MainWindow.LidoSelected.Dest;
                this.PopulateLIDOStackPanel();
            }
            if (senderElement.Name == "OTHER")
            {
                this.enterIcaoBox.FontSize = 50;
                // Index 2 is the OTHER button in the three-button menu. The box is appended in its
                // place, so Tb_KeyDown later removes index 2 again to take the box out.
                this.LeftStackPanel.Children.RemoveAt(2);
                this.LeftStackPanel.Children.Add(this.enterIcaoBox);
                // Focus is deferred to Render priority so the box has been laid out and can take
                // focus.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new System.Action(delegate ()
                {
                    this.enterIcaoBox.Focus();
                }));
                // Puts the caret after any text left in the box from an earlier attempt.
                this.enterIcaoBox.SelectionStart = this.enterIcaoBox.Text.Length;
                // Removing before adding keeps exactly one KeyDown subscription, however many
                // times OTHER is clicked.
                this.enterIcaoBox.KeyDown -= new System.Windows.Input.KeyEventHandler(this.Tb_KeyDown);
                this.enterIcaoBox.KeyDown += new System.Windows.Input.KeyEventHandler(this.Tb_KeyDown);
            }
            if (senderElement.Name == "BACK")
            {
                this.lidoSelected = MainWindow.LidoSelected.Menu;
                this.PopulateLIDOStackPanel();
                this.ChartDisplay.Content = null;
                // Reset so the next catalogue opens at its first chart.
                this.selectedChartIndex = 0;
            }
        }

        /// <summary>
        /// Accepts an ICAO code only when the box holds exactly four characters and Enter is
        /// pressed, so "lfpg" is shown as LFPG. It swaps the box back for an OTHER button, awaits
        /// the catalogue fetch for origin, destination and the new code, then opens the Other
        /// catalogue.
        /// </summary>
        private async void Tb_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (enterIcaoBox.Text.Length == 4 && e.Key == System.Windows.Input.Key.Enter)
            {
                this.LeftStackPanel.Children.RemoveAt(2);
                selectedOtherICAO = enterIcaoBox.Text.ToUpper();
                this.DrawStackButton(selectedOtherICAO, "OTHER", false, "");
                // Awaited so the Other catalogue is filled before PopulateLIDOStackPanel reads it;
                // the UI thread stays free during the wait.
                await navdataPro.PopulateChartData(dispatchConnection.OriginICAO, dispatchConnection.DestinationICAO, selectedOtherICAO, settings.appKey, settings.NavDataProEmail, settings.NavdataProSerial);
                enterIcaoBox.Text = "";
                lidoSelected = MainWindow.LidoSelected.Other;
                this.PopulateLIDOStackPanel();
            }
        }

        /// <summary>
        /// Shows the loadsheet as plain text styled like the plan page, and replaces the left panel
        /// with a single highlighted "Loadsheet" label that has no click handler.
        /// </summary>
        private void PopulateLoadsheetContent(System.String loadsheet)
        {
            this.ContentSection.Visibility = System.Windows.Visibility.Visible;
            this.ImagesContent.Visibility = System.Windows.Visibility.Hidden;
            this.ChartDisplay.Visibility = System.Windows.Visibility.Hidden;
            this.SimFreezesPage.Visibility = System.Windows.Visibility.Hidden;
            this.SimServicesPage.Visibility = System.Windows.Visibility.Hidden;
            this.TwitchViewer.Visibility = System.Windows.Visibility.Hidden;
            this.pdfWebViewer.Visibility = System.Windows.Visibility.Hidden;
            System.Windows.Controls.TextBlock content = new System.Windows.Controls.TextBlock();
            if (this.DarkMode)
            {
                content.Foreground = System.Windows.Media.Brushes.White;
                content.Background = System.Windows.Media.Brushes.Black;
            }
            else
            {
                content.Foreground = System.Windows.Media.Brushes.Black;
                content.Background = System.Windows.Media.Brushes.White;
            }
            content.FontFamily = new System.Windows.Media.FontFamily("Consolas");
            content.FontSize = 20;
            this.ContentSection.Content = content;
            content.Margin = new System.Windows.Thickness(10, 5, 5, 5);
            content.Text = loadsheet;

            // The left panel is rebuilt here rather than by the caller, so a dark-mode redraw of
            // the loadsheet also restores it.
            this.LeftStackPanel.Children.Clear();
            System.Windows.Controls.Border border = new System.Windows.Controls.Border();
            border.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(221, 221, 221, 221));
            border.Height = 50;
            border.Margin = new System.Windows.Thickness(3, 1, 3, 1);
            border.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            border.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 153, 153, 153));
            System.Windows.Controls.Label displayData = new System.Windows.Controls.Label();
            displayData.Foreground = System.Windows.Media.Brushes.White;
            displayData.Height = 50;
            displayData.FontSize = 20;
            displayData.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            displayData.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            displayData.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            displayData.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            displayData.Content = "Loadsheet";
            border.Child = displayData;
            this.LeftStackPanel.Children.Add(border);
        }

        /// <summary>
        /// Toggles the chart between the 1100 default and the image's own width in
        /// device-independent units. It acts only on the LIDO page.
        /// </summary>
        private void FullScreen_MouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.activePage == MainWindow.ActivePage.LIDO)
            {
                // A width equal to Source.Width means native size is showing, so the click
                // restores 1100. Any other width, including a zoomed one, jumps to native size.
                if (this.Chartimage.Width == this.Chartimage.Source.Width)
                {
                    this.Chartimage.Width = 1100;
                    return;
                }
                this.Chartimage.Width = this.Chartimage.Source.Width;
            }
        }

        /// <summary>
        /// Adds 90 degrees to the shared matrix. As a LayoutTransform, the rotated bounds are
        /// measured again, so a portrait chart lays out as landscape; four clicks return to the
        /// start.
        /// </summary>
        private void RotateRight_MouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.activePage == MainWindow.ActivePage.LIDO)
            {
                System.Windows.Media.Matrix matrix = this.matrixTransform.Matrix;
                matrix.Rotate(90);
                this.matrixTransform.Matrix = matrix;
                this.Chartimage.LayoutTransform = this.matrixTransform;
            }
        }

        /// <summary>
        /// Same as RotateRight with −90 degrees, so one left click and one right click cancel out.
        /// </summary>
        private void RotateLeft_MouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.activePage == MainWindow.ActivePage.LIDO)
            {
                System.Windows.Media.Matrix matrix = this.matrixTransform.Matrix;
                matrix.Rotate(-90);
                this.matrixTransform.Matrix = matrix;
                this.Chartimage.LayoutTransform = this.matrixTransform;
            }
        }

        /// <summary>
        /// Opens Sim Control with whichever sub-page was last selected, Services by default.
        /// </summary>
        private void SimControl_MouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.activePage = MainWindow.ActivePage.SimControl;
            this.UpdateMenuButtons();
            this.DrawSimControlStackPanel();
            this.DrawSimControlPage();
        }

        /// <summary>
        /// Each click widens the chart by 100, for example from 1100 to 1200, with no upper limit.
        /// </summary>
        private void ZoomIn_MouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.activePage == MainWindow.ActivePage.LIDO)
            {
                this.Chartimage.Width = this.Chartimage.Width + 100;
            }
        }

        /// <summary>
        /// Shrinks by 100 only while the width is over 100, so it never reaches zero. For example,
        /// 1100 stops at 100 after ten clicks, and 850 stops at 50.
        /// </summary>
        private void ZoomOut_MouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.activePage == MainWindow.ActivePage.LIDO && this.Chartimage.Width > 100)
            {
                this.Chartimage.Width = this.Chartimage.Width - 100;
            }
        }

        /// <summary>
        /// Flips the mode, recolours the hosts and swaps the icon, then redraws the active page,
        /// because the text pages build their TextBlock with colours fixed at creation. LIDO,
        /// Library and Sim Control are not redrawn here.
        /// </summary>
        private void DarkMode_MouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.DarkMode)
            {
                this.DarkMode = false;
                this.DarkModeIcon.Icon = FontAwesomeIcon.LightbulbOutline;
                this.ContentSection.Background = System.Windows.Media.Brushes.White;
                this.ChartDisplay.Background = System.Windows.Media.Brushes.White;
                this.ImagesContent.Background = System.Windows.Media.Brushes.White;
                this.twitchData.Background = System.Windows.Media.Brushes.White;
                this.TwitchViewer.Background = System.Windows.Media.Brushes.White;
            }
            else
            {
                this.DarkMode = true;
                this.DarkModeIcon.Icon = FontAwesomeIcon.MoonOutline;
                this.ContentSection.Background = System.Windows.Media.Brushes.Black;
                this.ChartDisplay.Background = System.Windows.Media.Brushes.Black;
                this.ImagesContent.Background = System.Windows.Media.Brushes.Black;
                this.twitchData.Background = System.Windows.Media.Brushes.Black;
                this.TwitchViewer.Background = System.Windows.Media.Brushes.Black;
            }
            // Each branch re-renders from the stored index or text, so the current page is kept
            // and only its colours change.
            if (this.activePage == MainWindow.ActivePage.FlightPlan)
            {
                this.PopulateFlightPlanContent(this.ReturnPlanTextOnly(this.dispatchConnection.PlanHTMLPages[this.flightPlanCurrentPage]));
            }
            if (this.activePage == MainWindow.ActivePage.LoadSheet)
            {
                this.PopulateLoadsheetContent(this.dispatchConnection.Loadsheet);
            }
            if (this.activePage == MainWindow.ActivePage.Images)
            {
                this.PopulateImageContent(this.dispatchConnection.PlanImages[this.imagesCurrentPage]);
            }
            if (this.activePage == MainWindow.ActivePage.TwitchChat)
            {
                this.DrawTwitchChatMainWindow();
                this.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns to the plan at the last viewed page and rebuilds its button list.
        /// </summary>
        private void FlightPlan_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.activePage = MainWindow.ActivePage.FlightPlan;
            this.UpdateMenuButtons();
            this.PopulatePlanStackPanel();
            this.PopulateFlightPlanContent(this.ReturnPlanTextOnly(this.dispatchConnection.PlanHTMLPages[this.flightPlanCurrentPage]));
        }

        /// <summary>
        /// Opens the chat page. UpdateMenuButtons also rebuilds the Twitch and Discord buttons and
        /// hides the mini-chat labels for this page.
        /// </summary>
        private void TwitchChat_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.activePage = MainWindow.ActivePage.TwitchChat;
            this.UpdateMenuButtons();
            this.DrawTwitchChatMainWindow();
        }

        /// <summary>
        /// Manual reload, ignored while a load is in progress.
        /// </summary>
        private void RefreshFlightMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.LoadFlightPlan();
        }

        /// <summary>
        /// Opens the chart browser in its current lidoSelected state, so a previously opened chart
        /// list and chart are shown again.
        /// </summary>
        private void LIDO_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.activePage = MainWindow.ActivePage.LIDO;
            this.UpdateMenuButtons();
            PopulateLIDOStackPanel();
            this.PopulateLIDOChartContent();
        }

        /// <summary>
        /// Opens the library with the last chosen document.
        /// </summary>
        private void Library_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.activePage = MainWindow.ActivePage.Library;
            this.UpdateMenuButtons();
            this.DrawLibraryStackPanel();
            this.DrawLibraryContent();
        }

        /// <summary>
        /// The loadsheet text comes straight from dispatchConnection.Loadsheet, with no header
        /// stripping.
        /// </summary>
        private void LoadSheet_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.activePage = MainWindow.ActivePage.LoadSheet;
            this.UpdateMenuButtons();
            this.LeftStackPanel.Children.Clear();
            this.ContentSection.Content = null;
            this.PopulateLoadsheetContent(this.dispatchConnection.Loadsheet);
        }

        /// <summary>
        /// Highlights the active page's menu icon and label in white and greys the rest with ARGB
        /// 255,119,119,119. It also applies each page's side effects: leaving Sim Control hides the
        /// PSX and Vatspy windows, leaving chat hides Discord and shows the mini-chat labels,
        /// entering chat rebuilds its buttons, and only LIDO shows the zoom, rotate and full-screen
        /// controls.
        /// </summary>
        private void UpdateMenuButtons()
        {
            if (this.activePage == MainWindow.ActivePage.FlightPlan)
            {
                this.FlightPlanIcon.Foreground = System.Windows.Media.Brushes.White;
                this.FlightPlanFont.Foreground = System.Windows.Media.Brushes.White;
            }
            else
            {
                this.FlightPlanIcon.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
                this.FlightPlanFont.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
            }
            if (this.activePage == MainWindow.ActivePage.Library)
            {
                this.LibraryIcon.Foreground = System.Windows.Media.Brushes.White;
                this.LibraryFont.Foreground = System.Windows.Media.Brushes.White;
            }
            else
            {
                this.LibraryIcon.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
                this.LibraryFont.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
            }
            if (this.activePage == MainWindow.ActivePage.SimControl)
            {
                this.SimControlIcon.Foreground = System.Windows.Media.Brushes.White;
                this.SimControlFont.Foreground = System.Windows.Media.Brushes.White;
            }
            else
            {
                this.SimControlIcon.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
                this.SimControlFont.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
                // These hides run on every page switch except to Sim Control, so external windows
                // never cover another page.
                windowManager.HidePSXWindow(System.Convert.ToInt32(Left + LeftStackPanel.Width), System.Convert.ToInt32(Top), Convert.ToInt32(Width - LeftStackPanel.Width), Convert.ToInt32(Height - MenuBar.ActualHeight - 17));
                windowManager.HideVATSPYWindow(System.Convert.ToInt32(Left + LeftStackPanel.Width), System.Convert.ToInt32(Top), Convert.ToInt32(Width - LeftStackPanel.Width), Convert.ToInt32(Height - MenuBar.ActualHeight - 17));
            }
            if (this.activePage == MainWindow.ActivePage.TwitchChat)
            {
                this.TwitchChatIcon.Foreground = System.Windows.Media.Brushes.White;
                this.TwitchChatFont.Foreground = System.Windows.Media.Brushes.White;
                this.LeftStackPanel.Children.Clear();
                this.DrawSimStackButton("Twitch Chat", "TWITCH", false);
                this.DrawSimStackButton("Discord", "DISCORD", true);
                this.DrawTwitchChatMainWindow();

                // The mini labels repeat the chat, so they are hidden while the full chat page is
                // open.
                MiniChatMessage1.Visibility = Visibility.Hidden;
                MiniChatMessage2.Visibility = Visibility.Hidden;
                MiniChatMessage3.Visibility = Visibility.Hidden;
                MiniChatMessage4.Visibility = Visibility.Hidden;
            }
            else
            {
                MiniChatMessage1.Visibility = Visibility.Visible;
                MiniChatMessage2.Visibility = Visibility.Visible;
                MiniChatMessage3.Visibility = Visibility.Visible;
                MiniChatMessage4.Visibility = Visibility.Visible;
                this.TwitchChatIcon.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
                this.TwitchChatFont.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
                // Uses the same content-area rectangle as the show call in
                // DrawTwitchChatMainWindow.
                windowManager.HideDiscordWindow(System.Convert.ToInt32(Left + LeftStackPanel.Width), System.Convert.ToInt32(Top), Convert.ToInt32(Width - LeftStackPanel.Width), Convert.ToInt32(Height - MenuBar.ActualHeight - 17));
            }
            if (this.activePage == MainWindow.ActivePage.LoadSheet)
            {
                this.LoadsheetIcon.Foreground = System.Windows.Media.Brushes.White;
                this.LoadsheetFont.Foreground = System.Windows.Media.Brushes.White;
            }
            else
            {
                this.LoadsheetIcon.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
                this.LoadsheetFont.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
            }
            if (this.activePage == MainWindow.ActivePage.Images)
            {
                this.ImagesIcon.Foreground = System.Windows.Media.Brushes.White;
                this.ImagesFont.Foreground = System.Windows.Media.Brushes.White;
            }
            else
            {
                this.ImagesIcon.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
                this.ImagesFont.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
            }
            if (this.activePage == MainWindow.ActivePage.LIDO)
            {
                this.LIDOIcon.Foreground = System.Windows.Media.Brushes.White;
                this.LIDOFont.Foreground = System.Windows.Media.Brushes.White;
                // The chart tools act only when activePage is LIDO, and they are hidden everywhere
                // else to match.
                this.ZoomIn.Visibility = System.Windows.Visibility.Visible;
                this.ZoomOut.Visibility = System.Windows.Visibility.Visible;
                this.RotateLeft.Visibility = System.Windows.Visibility.Visible;
                this.RotateRight.Visibility = System.Windows.Visibility.Visible;
                this.FullScreenIcon.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.ZoomIn.Visibility = System.Windows.Visibility.Hidden;
                this.ZoomOut.Visibility = System.Windows.Visibility.Hidden;
                this.RotateLeft.Visibility = System.Windows.Visibility.Hidden;
                this.RotateRight.Visibility = System.Windows.Visibility.Hidden;
                this.FullScreenIcon.Visibility = System.Windows.Visibility.Hidden;
                this.LIDOIcon.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
                this.LIDOFont.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 119, 119, 119));
            }
        }

        /// <summary>
        /// Hides the other content hosts, then shows the sub-page for simControlSelected: the
        /// services page for Services, the freezes page for Freeze and PSX, and the VNC page for
        /// vPilot.
        /// </summary>
        private void DrawSimControlPage()
        {
            this.ContentSection.Visibility = System.Windows.Visibility.Hidden;
            this.ImagesContent.Visibility = System.Windows.Visibility.Hidden;
            this.ChartDisplay.Visibility = System.Windows.Visibility.Hidden;
            this.TwitchViewer.Visibility = System.Windows.Visibility.Hidden;
            this.pdfWebViewer.Visibility = System.Windows.Visibility.Hidden;
            if (this.simControlSelected == MainWindow.SimControlSelected.Services)
            {
                this.SimFreezesPage.Visibility = System.Windows.Visibility.Hidden;
                this.SimServicesPage.Visibility = System.Windows.Visibility.Visible;
                this.SimVNCPage.Visibility = Visibility.Hidden;
            }
            if (this.simControlSelected == MainWindow.SimControlSelected.Freeze)
            {
                this.SimFreezesPage.Visibility = System.Windows.Visibility.Visible;
                this.SimServicesPage.Visibility = System.Windows.Visibility.Hidden;
                this.SimVNCPage.Visibility = Visibility.Hidden;
            }
            if (this.simControlSelected == MainWindow.SimControlSelected.PSX)
            {
                this.SimFreezesPage.Visibility = System.Windows.Visibility.Visible;
                this.SimServicesPage.Visibility = System.Windows.Visibility.Hidden;
                this.SimVNCPage.Visibility = Visibility.Hidden;
            }
            if (this.simControlSelected == MainWindow.SimControlSelected.vPilot)
            {
                this.SimFreezesPage.Visibility = System.Windows.Visibility.Hidden;
                this.SimServicesPage.Visibility = System.Windows.Visibility.Hidden;
                this.SimVNCPage.Visibility = Visibility.Visible;
                // The first visit only starts connecting to the vPilot host on VNC port 5900 with
                // the configured password, then returns. Later visits rescale and refresh the
                // existing session.
                if (!VncHost.IsConnected)
                {
                    VncHost.ConnectAsync(settings.vPilotVNCIP, 5900, settings.vPilotVNCPassword);
                    return;
                }
                // Switching ScaleToFit off and back on re-applies the fit to the host's current
                // size.
                VncHost.ScaleToFit = false;
                VncHost.ScaleToFit = true;
                VncHost.UpdateAsync();
            }
        }

        /// <summary>
        /// Runs when the socket reports new simulator state, and also directly after each local
        /// button change. Each update is sent through Dispatcher.Invoke, which runs it inline when
        /// already on the UI thread.
        /// </summary>
        private void PsxSocket_UIUpdate()
        {
            //Update Outer Door Buttons
            System.Windows.Application.Current.Dispatcher.Invoke(() => { this.UpdateDoorsButtons(); });
            //Update AutoMan Label
            System.Windows.Application.Current.Dispatcher.Invoke(() => { this.UpdateDoorAutoMan(); });
            //Update Ext Pwr & Air Buttons 
            System.Windows.Application.Current.Dispatcher.Invoke(() => { this.UpdateExtPwrAir(); });
            //Update Pushback Display
            System.Windows.Application.Current.Dispatcher.Invoke(() => { this.UpdatePushBack(); });

        }

        /// <summary>
        /// Sets the pushback controls from the two characters at positions 1 and 2 of
        /// psxSocket.Towing, so "x10..." gives "10". Codes 10 and 80 show only a wide Start button;
        /// 79, 98, 20 and 15 show a status label; 97 and 78 show Left, Straight and Stop with the
        /// current pbDir in yellow. Any other code leaves the controls as they were.
        /// </summary>
        private void UpdatePushBack()
        {
            System.Windows.Media.SolidColorBrush yellow = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 0));
            System.Windows.Media.SolidColorBrush grey = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 153, 153, 153));
            System.Windows.Media.SolidColorBrush green = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 51, 255, 51));
            System.Windows.Media.SolidColorBrush red = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 255, 51, 51));
            // Towing must be at least three characters long, or Substring throws.
            switch (psxSocket.Towing.Substring(1, 2))
            {
                case "10":
                case "80":
                    this.btnPushCenter.Content = "Start";
                    // Start is 339 wide when alone. In steering mode, the same button shrinks to
                    // 113 to sit between Left and Right.
                    this.btnPushCenter.Width = 339;
                    this.btnPushCenter.Visibility = System.Windows.Visibility.Visible;
                    this.btnPushCenter.Background = grey;
                    this.btnPushLeft.Visibility = System.Windows.Visibility.Collapsed;
                    this.btnPushRight.Visibility = System.Windows.Visibility.Collapsed;
                    this.lblPushState.Visibility = System.Windows.Visibility.Collapsed;
                    this.lblStopPush.Visibility = System.Windows.Visibility.Collapsed;
                    break;

            }
            // Each check reads the code afresh and matches a different set of values, so at most
            // one of these blocks applies per update.
            switch (psxSocket.Towing.Substring(1, 2))
            {
                case "79":
                case "98":
                    this.lblPushState.Visibility = System.Windows.Visibility.Visible;
                    this.lblPushState.Background = green;
                    this.lblPushState.Content = "RELEASE BRAKES PLEASE";
                    this.btnPushLeft.Visibility = System.Windows.Visibility.Collapsed;
                    this.btnPushRight.Visibility = System.Windows.Visibility.Collapsed;
                    this.btnPushCenter.Visibility = System.Windows.Visibility.Collapsed;
                    this.lblStopPush.Visibility = System.Windows.Visibility.Collapsed;
                    break;

            }
            if (psxSocket.Towing.Substring(1, 2) == "20")
            {
                this.lblPushState.Visibility = System.Windows.Visibility.Visible;
                this.lblPushState.Background = red;
                this.lblPushState.Content = "STOPPING PUSH";
                this.btnPushLeft.Visibility = System.Windows.Visibility.Collapsed;
                this.btnPushRight.Visibility = System.Windows.Visibility.Collapsed;
                this.btnPushCenter.Visibility = System.Windows.Visibility.Collapsed;
                this.lblStopPush.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (psxSocket.Towing.Substring(1, 2) == "15")
            {
                this.lblPushState.Visibility = System.Windows.Visibility.Visible;
                this.lblPushState.Background = green;
                this.lblPushState.Content = "SET BRAKES PLEASE";
                this.btnPushLeft.Visibility = System.Windows.Visibility.Collapsed;
                this.btnPushRight.Visibility = System.Windows.Visibility.Collapsed;
                this.btnPushCenter.Visibility = System.Windows.Visibility.Collapsed;
                this.lblStopPush.Visibility = System.Windows.Visibility.Collapsed;
            }
            switch (psxSocket.Towing.Substring(1, 2))
            {
                case "97":
                case "78":
                    this.btnPushCenter.Content = "Straight";
                    this.btnPushCenter.Width = 113;
                    this.btnPushLeft.Visibility = System.Windows.Visibility.Visible;
                    this.btnPushRight.Visibility = System.Windows.Visibility.Visible;
                    this.btnPushCenter.Visibility = System.Windows.Visibility.Visible;
                    this.lblStopPush.Visibility = System.Windows.Visibility.Visible;
                    this.lblStopPush.Background = red;
                    this.lblPushState.Visibility = System.Windows.Visibility.Collapsed;
                    // pbDir is set locally by the push handlers, so the highlight follows the last
                    // button pressed. A value other than L, C or R leaves the colours unchanged.
                    if (this.psxSocket.pbDir == "L")
                    {
                        this.btnPushLeft.Background = yellow;
                        this.btnPushCenter.Background = grey;
                        this.btnPushRight.Background = grey;
                    }
                    if (this.psxSocket.pbDir == "C")
                    {
                        this.btnPushLeft.Background = grey;
                        this.btnPushCenter.Background = yellow;
                        this.btnPushRight.Background = grey;
                    }
                    if (this.psxSocket.pbDir == "R")
                    {
                        this.btnPushLeft.Background = grey;
                        this.btnPushCenter.Background = grey;
                        this.btnPushRight.Background = yellow;
                    }
                    break;

            }
        }

        /// <summary>
        /// Shows external power 1, power 2 and air as on or off from bits of PwrState (1 and 8) and
        /// AirState (1). Pushback is allowed only when all three are off and the doors are CLOSE;
        /// for example, PwrState 9 lights both power buttons and hides the pushback grid.
        /// </summary>
        private void UpdateExtPwrAir()
        {
            // Despite its name, this brush is opaque yellow, the same colour used for "on" in the
            // door and pushback buttons.
            System.Windows.Media.SolidColorBrush green = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 0));
            System.Windows.Media.SolidColorBrush grey = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 153, 153, 153));
            // Cleared by any connected source, and the pushback grid needs it to stay true.
            bool btnState = true;
            if ((psxSocket.PwrState & 1) != 1)
            {
                this.btnExtPwr1.Background = grey;
            }
            else
            {
                this.btnExtPwr1.Background = green;
                btnState = false;
            }
            if ((psxSocket.PwrState & 8) != 8)
            {
                this.btnExtPwr2.Background = grey;
            }
            else
            {
                this.btnExtPwr2.Background = green;
                btnState = false;
            }
            if ((psxSocket.AirState & 1) != 1)
            {
                this.btnExtAir.Background = grey;
            }
            else
            {
                this.btnExtAir.Background = green;
                btnState = false;
            }
            // Both conditions are checked on every update, so opening a door or connecting power
            // hides the grid straight away.
            if (btnState && psxSocket.doorMode == "CLOSE")
            {
                this.PushBackGrid.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.PushBackGrid.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sets the door label from AutoMan: 0 shows automatic, 636664 manual, and any other value
        /// the mixed AUTO/MAN state. The three switches run in turn, and only one can match a given
        /// value.
        /// </summary>
        private void UpdateDoorAutoMan()
        {
            switch (psxSocket.AutoMan)
            {
                case 0:
                    this.lblDoorState.Content = "DOORS ARE AUTOMATIC";
                    this.lblDoorState.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 102, 255, 102));
                    break;

            }
            switch (psxSocket.AutoMan)
            {
                case 636664:
                    this.lblDoorState.Content = "DOORS ARE MANUAL";
                    this.lblDoorState.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 102, 102));
                    break;
            }
            switch (psxSocket.AutoMan)
            {
                case 0:
                case 636664:
                    break;
                default:
                    this.lblDoorState.Content = "DOORS ARE AUTO/MAN";
                    this.lblDoorState.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 102, 102, 255));
                    break;
            }
        }

        /// <summary>
        /// Highlights the button matching doorMode: CLOSE lights closed, PRIOR final call, BOARDING
        /// boarding and EARLY turnaround. An unknown mode leaves all four as they were.
        /// </summary>
        private void UpdateDoorsButtons()
        {
            System.Windows.Media.SolidColorBrush on = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 0));
            System.Windows.Media.SolidColorBrush off = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 153, 153, 153));
            if (psxSocket.doorMode == "CLOSE")
            {
                this.btnClosedDoor.Background = on;
                this.btnFinalCallDoor.Background = off;
                this.btnTurnaroundDoor.Background = off;
                this.btnBoardingDoor.Background = off;
            }
            if (psxSocket.doorMode == "PRIOR")
            {
                this.btnClosedDoor.Background = off;
                this.btnFinalCallDoor.Background = on;
                this.btnTurnaroundDoor.Background = off;
                this.btnBoardingDoor.Background = off;
            }
            if (psxSocket.doorMode == "BOARDING")
            {
                this.btnClosedDoor.Background = off;
                this.btnFinalCallDoor.Background = off;
                this.btnTurnaroundDoor.Background = off;
                this.btnBoardingDoor.Background = on;
            }
            if (psxSocket.doorMode == "EARLY")
            {
                this.btnClosedDoor.Background = off;
                this.btnFinalCallDoor.Background = off;
                this.btnTurnaroundDoor.Background = on;
                this.btnBoardingDoor.Background = off;
            }
        }

        /// <summary>
        /// Rebuilds the Sim Control list and places the external windows. The PSX and Vatspy
        /// windows are fitted into the content area when selected and hidden otherwise, using the
        /// same rectangle as the Discord window.
        /// </summary>
        private void DrawSimControlStackPanel()
        {
            this.LeftStackPanel.Children.Clear();
            // The Name strings passed here are the ones SimButton_MouseLeftButtonDown compares, so
            // both must change together.
            this.DrawSimStackButton("Services", "ServicesMenu", this.simControlSelected == MainWindow.SimControlSelected.Services);
            if (this.simControlSelected == MainWindow.SimControlSelected.PSX)
            {
                this.DrawSimStackButton("PSX Instructor", "PSX", true);
                windowManager.FindAndResizePSXWindow(System.Convert.ToInt32(Left + LeftStackPanel.Width), System.Convert.ToInt32(Top), Convert.ToInt32(Width - LeftStackPanel.Width), Convert.ToInt32(Height - MenuBar.ActualHeight - 17));
            }
            else
            {
                windowManager.HidePSXWindow(System.Convert.ToInt32(Left + LeftStackPanel.Width), System.Convert.ToInt32(Top), Convert.ToInt32(Width - LeftStackPanel.Width), Convert.ToInt32(Height - MenuBar.ActualHeight - 17));
                this.DrawSimStackButton("PSX Instructor", "PSX", false);
            }
            if (this.simControlSelected == MainWindow.SimControlSelected.vPilot)
            {
                this.DrawSimStackButton("vPilot", "VPILOT", true);
            }
            else
            {
                this.DrawSimStackButton("vPilot", "VPILOT", false);
            }
            if (this.simControlSelected == MainWindow.SimControlSelected.Vatspy)
            {
                windowManager.FindAndResizeVATSPYWindow(System.Convert.ToInt32(Left + LeftStackPanel.Width), System.Convert.ToInt32(Top), Convert.ToInt32(Width - LeftStackPanel.Width), Convert.ToInt32(Height - MenuBar.ActualHeight - 17));
                this.DrawSimStackButton("Vatspy", "VATSPY", true);
            }
            else
            {
                windowManager.HideVATSPYWindow(System.Convert.ToInt32(Left + LeftStackPanel.Width), System.Convert.ToInt32(Top), Convert.ToInt32(Width - LeftStackPanel.Width), Convert.ToInt32(Height - MenuBar.ActualHeight - 17));
                this.DrawSimStackButton("Vatspy", "VATSPY", false);
            }
        }

        /// <summary>
        /// Same button builder as the library one, but clicks go to SimButton_MouseLeftButtonDown,
        /// which also serves the chat page's TWITCH and DISCORD buttons.
        /// </summary>
        public void DrawSimStackButton(System.String text, System.String ButtonName, bool selected)
        {
            System.Windows.Controls.Border borderContent = new System.Windows.Controls.Border();
            borderContent.Height = 50;
            borderContent.Margin = new System.Windows.Thickness(3, 1, 3, 1);
            borderContent.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;

            System.Windows.Controls.Label displayData = new System.Windows.Controls.Label();
            displayData.Width = 218;
            displayData.Foreground = System.Windows.Media.Brushes.White;
            displayData.Height = 50;
            if (text.Length > 18)
            {
                text = text.Substring(0, 18) + "..";
            }
            displayData.FontSize = 20;
            displayData.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            displayData.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            displayData.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            displayData.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            displayData.Content = text;
            displayData.Name = ButtonName;
            displayData.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.SimButton_MouseLeftButtonDown);
            if (selected)
            {
                displayData.Foreground = System.Windows.Media.Brushes.White;
                borderContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(153, 153, 153, 153));
            }
            else
            {
                displayData.Foreground = System.Windows.Media.Brushes.Black;
                borderContent.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(221, 221, 221, 221));
            }
            borderContent.Child = displayData;
            this.LeftStackPanel.Children.Add(borderContent);
        }

        /// <summary>
        /// Maps the clicked Name either to a sim sub-page, redrawing the list and the page, or to a
        /// chat source, redrawing the chat. Names are compared exactly, so they must stay in step
        /// with DrawSimControlStackPanel and UpdateMenuButtons.
        /// </summary>
        private void SimButton_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.FrameworkElement senderElement = (e.Source as System.Windows.FrameworkElement);
            if (senderElement.Name == "ServicesMenu")
            {
                this.simControlSelected = MainWindow.SimControlSelected.Services;
                this.DrawSimControlStackPanel();
                this.DrawSimControlPage();
            }
            if (senderElement.Name == "FreezeMenu")
            {
                this.simControlSelected = MainWindow.SimControlSelected.Freeze;
                this.DrawSimControlStackPanel();
                this.DrawSimControlPage();
            }
            if (senderElement.Name == "PSX")
            {
                this.simControlSelected = MainWindow.SimControlSelected.PSX;
                this.DrawSimControlStackPanel();
                this.DrawSimControlPage();
            }
            if (senderElement.Name == "VPILOT")
            {
                this.simControlSelected = MainWindow.SimControlSelected.vPilot;
                this.DrawSimControlStackPanel();
                this.DrawSimControlPage();
            }
            if (senderElement.Name == "VATSPY")
            {
                this.simControlSelected = MainWindow.SimControlSelected.Vatspy;
                this.DrawSimControlStackPanel();
                this.DrawSimControlPage();
            }
            if (senderElement.Name == "TWITCH")
            {
                this.chatSelected = ChatSelected.twitch;
                this.DrawTwitchChatMainWindow();
            }
            if (senderElement.Name == "DISCORD")
            {
                this.chatSelected = ChatSelected.discord;
                this.DrawTwitchChatMainWindow();
            }
        }

        /// <summary>
        /// Sends the close command, sets doorMode locally at once and refreshes, so the buttons and
        /// the pushback gate change without waiting for the socket to report.
        /// </summary>
        private void DoorClose_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.psxSocket.SendMessage("addon=DOORS.MODULE;;;;CLOSE" + "\n");
            psxSocket.doorMode = "CLOSE";
            PsxSocket_UIUpdate();
        }

        /// <summary>
        /// Toggles bit 1 of PwrState and sends the whole value under Qi132, so 8 becomes 9 and
        /// "Qi132=9" is sent, and 9 becomes 8. The local value changes first so the refresh shows
        /// it immediately.
        /// </summary>
        private void ExtPwr1_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if ((psxSocket.PwrState & 1) != 1)
            {
                // OR here and + in ExtPwr2 give the same result, because the bit is known to be
                // clear.
                psxSocket.PwrState = psxSocket.PwrState | 1;
            }
            else
            {
                psxSocket.PwrState = psxSocket.PwrState - 1;
            }
            psxSocket.SendMessage("Qi132=" + psxSocket.PwrState.ToString() + "\n");
            PsxSocket_UIUpdate();
        }

        /// <summary>
        /// Toggles bit 8 of the same PwrState value and sends it under the same Qi132 key, so both
        /// power buttons share one message; for example, 1 becomes 9.
        /// </summary>
        private void ExtPwr2_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if ((psxSocket.PwrState & 8) != 8)
            {
                psxSocket.PwrState = psxSocket.PwrState + 8;
            }
            else
            {
                psxSocket.PwrState = psxSocket.PwrState - 8;
            }
            psxSocket.SendMessage("Qi132=" + psxSocket.PwrState.ToString() + "\n");
            PsxSocket_UIUpdate();
        }

        /// <summary>
        /// Toggles bit 1 of AirState and sends it under Qi174, so 0 becomes 1 and 1 becomes 0.
        /// </summary>
        private void ExtAir_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if ((psxSocket.AirState & 1) != 1)
            {
                psxSocket.AirState = psxSocket.AirState + 1;
            }
            else
            {
                psxSocket.AirState = psxSocket.AirState - 1;
            }
            psxSocket.SendMessage("Qi174=" + psxSocket.AirState.ToString() + "\n");
            PsxSocket_UIUpdate();
        }

        /// <summary>
        /// PRIOR lights the final-call button in UpdateDoorsButtons.
        /// </summary>
        private void DoorPrior_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.psxSocket.SendMessage("addon=DOORS.MODULE;;;;PRIOR" + "\n");
            psxSocket.doorMode = "PRIOR";
            PsxSocket_UIUpdate();
        }

        /// <summary>
        /// EARLY lights the turnaround button in UpdateDoorsButtons.
        /// </summary>
        private void DoorTurnaround_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.psxSocket.SendMessage("addon=DOORS.MODULE;;;;EARLY" + "\n");
            psxSocket.doorMode = "EARLY";
            PsxSocket_UIUpdate();
        }

        /// <summary>
        /// Same pattern as the other door handlers, for BOARDING.
        /// </summary>
        private void DoorBoarding_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.psxSocket.SendMessage("addon=DOORS.MODULE;;;;BOARDING" + "\n");
            psxSocket.doorMode = "BOARDING";
            PsxSocket_UIUpdate();
        }

        /// <summary>
        /// Only pbDir changes locally; the pushback display updates on the next socket UIUpdate.
        /// </summary>
        private void PushLeft_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.psxSocket.pbDir = "L";
            this.psxSocket.SendMessage("addon=SVCS.MODULE;;;;LEFT" + "\n");
        }

        /// <summary>
        /// The button's own text decides the command: "Start", set by UpdatePushBack for codes 10
        /// and 80, begins the push; otherwise it steers straight. Both cases set pbDir to C.
        /// </summary>
        private void PushStraight_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.btnPushCenter.Content.ToString() == "Start")
            {
                this.psxSocket.pbDir = "C";
                this.psxSocket.SendMessage("addon=SVCS.MODULE;;;;PUSH" + "\n");
            }
            else
            {
                this.psxSocket.pbDir = "C";
                this.psxSocket.SendMessage("addon=SVCS.MODULE;;;;STRAIGHT" + "\n");
            }
        }

        private void PushRight_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.psxSocket.pbDir = "R";
            this.psxSocket.SendMessage("addon=SVCS.MODULE;;;;RIGHT" + "\n");
        }

        /// <summary>
        /// Stop also resets pbDir to C, so a later steering display starts centred.
        /// </summary>
        private void PushStop_ButtonHandler(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.psxSocket.pbDir = "C";
            this.psxSocket.SendMessage("addon=SVCS.MODULE;;;;STOP" + "\n");
        }

        /// <summary>
        /// Summons crew only when the label shows the plain automatic or manual state and the doors
        /// are CLOSE. The label then changes, so further clicks do nothing until UpdateDoorAutoMan
        /// rewrites it.
        /// </summary>
        private void DoorState_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.String state = this.lblDoorState.Content.ToString();
            if (state == "DOORS ARE AUTOMATIC" || state == "DOORS ARE MANUAL")
            {
                if (psxSocket.doorMode == "CLOSE")
                {
                    this.lblDoorState.Content = "CABIN CREW SUMMONED TO DOORS";
                    this.lblDoorState.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 102, 255, 255));
                    this.psxSocket.SendMessage("addon=DOORS.MODULE;;;;MAN" + "\n");
                }
            }
        }

        /// <summary>
        /// Top-level page. FlightPlan, the first value, is the field's default.
        /// </summary>
        private enum ActivePage
        {
            FlightPlan,
            LoadSheet,
            Images,
            LIDO,
            SimControl,
            TwitchChat,
            Library
        }

        /// <summary>
        /// Chat source drawn by DrawTwitchChatMainWindow and set by the TWITCH and DISCORD buttons.
        /// </summary>
        private enum ChatSelected
        {
            twitch,
            discord
        }

        /// <summary>
        /// Library document, set from button Names by LibraryButton_MouseLeftButtonDown and read by
        /// DrawLibraryContent.
        /// </summary>
        private enum LibrarySelected
        {
            deptBrief,
            arrBrief,
            FCOM,
            MEL,
            Flightboard,
            SceneryList,
            RIM
        }

        /// <summary>
        /// Menu shows the three entry buttons. Chart means a chart was picked from the current
        /// catalogue, which leaves chartsList unchanged.
        /// </summary>
        private enum LidoSelected
        {
            Dept,
            Dest,
            Other,
            Menu,
            Chart
        }

        /// <summary>
        /// Sim Control sub-page. Services, the first value, is the default.
        /// </summary>
        private enum SimControlSelected
        {
            Services,
            Freeze,
            PSX,
            vPilot,
            Vatspy
        }
    }
}
