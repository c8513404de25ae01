/*
 * Keeps every interface string of the program as a public field with an English default in angle
 * brackets, and replaces the whole set from a per-language XML file the first time Instance is
 * read. Instance picks the file from Config.LanguageID, deserializes one CLocalization with
 * XmlSerializer under a shared lock, and caches it; on any error it keeps a fresh object with the
 * bracketed defaults. Reload clears the cache so the next read follows the current LanguageID, and
 * Save writes the cached object back to that language's file. XmlSerializer builds the object
 * through its constructor, which runs the field initializers, before filling elements, so any
 * field absent from the file keeps its bracketed default.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace BrameRo
{
    /// <summary>
    /// This class use for localization.
    /// </summary>
    public class CLocalization
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static CLocalization instance;
        /// <summary>
        /// Keeps the static accessor out of the serializer's view, so only the instance's public
        /// fields make up the XML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]    
        public static CLocalization Instance
        {
            // The object is built at most once between Reload calls; every later read returns the
            // same cached object without touching the disk.
            get
            {
                // Locking makes sure only one thread reads the file and assigns the instance.
                lock (lockFlag)
                {
                    // Checked inside the lock, so a thread that waited while another loaded the
                    // file gets that result instead of reading the file again.
                    if (instance == null)
                    {
                        // Choosing the name, opening the file and deserializing all sit in this
                        // try, so a failure in any of them ends in the fallback below.
                        try
                        {
                            // The same mapping appears in Save; both switches must be changed
                            // together, or Save writes a file that Instance never reads.
                            string sLangFile = "";
                            // A LanguageID other than 0, 1 or 2 leaves the file name empty, so the
                            // stream is opened on the folder path itself and fails into the
                            // fallback below.
                            switch (Config.LanguageID)
                            {
                                // For example, LanguageID 1 selects rus.xml, which is opened as
                                // the executable's folder plus a backslash plus rus.xml.
                                case 0:
                                    sLangFile = "eng.xml";
                                    break;
                                case 1:
                                    sLangFile = "rus.xml";
                                    break;
                                case 2:
                                    sLangFile = "chn.xml";
                                    break;
                            }
                            
                            // The files are looked up next to the executable's first module, not
                            // in the working directory.
                            string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                            //Retrieve the instance of CLocalization class from the xml file
                            using (System.IO.FileStream fs = new System.IO.FileStream(path + "\\" + sLangFile, System.IO.FileMode.Open))
                            {
                                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                                // DTDs are ignored and no resolver is set, so the file can pull in
                                // no outside entities or documents.
                                settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                                settings.XmlResolver = null;
                                // The nested using blocks dispose the reader before the stream,
                                // and both are closed even when Deserialize throws.
                                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(fs, settings))
                                {
                                    // By default the serializer expects a root element named
                                    // CLocalization with one child element per public field name;
                                    // a file with another root makes Deserialize throw
                                    // InvalidOperationException, which lands in the catch.
                                    System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(CLocalization));
                                    // The cache is replaced only on success; an exception leaves
                                    // instance null until the catch assigns the fallback.
                                    instance = (CLocalization)xs.Deserialize(reader);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Falls back to the defaults in angle brackets so the interface still
                            // has text, and the error is logged.
                            instance = new CLocalization();
                            // The fallback is assigned before reporting, so if the reporting code
                            // reads Instance on this thread, where the lock is re-entrant, it gets
                            // the defaults instead of trying the file again.
                            Program.ExceptionMessage(ex); 
                        }
                    }
                    // All callers share this one object, so edits to its fields are visible
                    // everywhere and are what Save writes.
                    return instance;
                }
            }
        }

        /// <summary>
        /// Only clears the cached instance; the next access to Instance reads the file for the
        /// current LanguageID. It takes the getter's lock, so a getter never returns null.
        /// </summary>
        public static void Reload()
        {
            // Nothing is loaded here; if the new language file is missing or invalid, the next
            // read yields the bracketed defaults again and reports the error.
            lock (lockFlag)
                instance = null;
        }

        /// <summary>
        /// Writes the shared instance, not this object, to the file for the current language.
        /// FileMode.Create truncates any existing file first.
        /// </summary>
        public void Save()
        {
            // Errors are reported and swallowed, so a caller cannot tell from the return whether
            // the file was written.
            try
            {
                // Mirrors the switch in Instance; an unmatched LanguageID leaves the name empty,
                // so the stream is created on the folder path and fails into the catch.
                string sLangFile = "";
                switch (Config.LanguageID)
                {
                    case 0:
                        sLangFile = "eng.xml";
                        break;
                    case 1:
                        sLangFile = "rus.xml";
                        break;
                    case 2:
                        sLangFile = "chn.xml";
                        break;
                }
                // Same folder that Instance reads from, so a saved file is what the next Reload
                // picks up.
                string path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
                using (System.IO.FileStream fs = new System.IO.FileStream(path + "\\" + sLangFile, System.IO.FileMode.Create))
                {
                    // Built for the same type as the serializer in Instance, so the layout written
                    // here is the one Instance reads back.
                    System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(CLocalization));
                    // If nothing has loaded the instance yet it is null, and the serializer writes
                    // an empty document.
                    xs.Serialize(fs, instance);
                }
            }
            catch (Exception ex)
            {
                // Uses the same reporting routine as a failed load, and the method then returns
                // normally.
                Program.ExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Strings.
        /// </summary>
        public string sExit = "<Exit>";
        /// <summary>
        /// Every field must stay public, non-static and writable, since XmlSerializer maps only
        /// those; renaming one renames its XML element, so existing language files stop filling it
        /// and it shows its bracketed default.
        /// </summary>
        public string sConnecting = "<Connecting...>";
        public string sAccount = "<Account>";
        public string sPassword = "<Password>";
        public string sCancel = "<Cancel>";
        public string sPositions = "<Positions>";
        public string sOrders = "<Orders>";
        public string sDealing = "<Dealing>";
        public string sNews = "<News>";
        public string sQuotes = "<Quotes>";
        public string sAnalysis = "<Analysis>";
        public string sDeposit = "<Deposit>";
        public string sInstrument = "<Instrument>";
        public string sInstr = "<Instr.>";
        public string sLot = "<Lot>";
        public string sProfit = "<Profit>";
        public string sPPS = "<PPS>";
        public string sOpening = "<Opening>";
        public string sPrice = "<Price>";
        public string sStatus = "<Status>";
        public string sType = "<Type>";
        public string sTime = "<Time>";
        public string sDate = "<Date>";
        public string sFullProfit = "<FullProfit>";
        public string sRestrictions = "<Restrictions>";
        /// <summary>
        /// Has no default text: it starts empty and is filled only by repeated string elements in
        /// the file, so the fallback object has no entries in it at all.
        /// </summary>
        public List<string> arsRestrictsType = new List<string>();
        public string sInformation = "<Information>";
        public string sSpread = "<Spread>";
        public string sSWAPLong = "<SWAP long>";
        public string sSWAPShort = "<SWAP short>";
        public string sPriceOnePip = "<Price of one pip>";
        public string sDealerMessage = "<Dealer message>";
        public string sIfDoneOrders = "<If Done orders>";
        public string sOpeningOrder = "<Opening order>";
        public string sOrderType = "<Order type>";
        public string sIfDone = "<If Done>";
        public string sOCO = "<One Cancels the Other>";
        public string sPlace = "<Place>";
        public string sRemove = "<Remove>";
        public string sChange = "<Change>";
        public string sWaitingConfirmation = "<Waiting for confirmation...>";
        public string sOCOOrders = "<OCO orders>";
        public string sOrder = "<Order>";
        public string sDeal = "<Deal>";
        public string sRequestPrice = "<Request price>";
        public string sBuy = "<Buy>";
        public string sSell = "<Sell>";
        public string sIDSMSettings = "<IDSM Settings>";
        public string sCountOfLoadedNews = "<Count of loaded news>";
        public string sMin = "<Min>";
        public string sMax = "<Max>";
        public string sApply = "<Apply>";
        public string sPasswordChanging = "<Password changing>";
        public string sOldPassword = "<Old password>";
        public string sNewPassword = "<New password>";
        public string sConfirmNewPassword = "<Confirm new password>";
        public string sDepositChanging = "<Deposit changing>";
        /// <summary>
        /// As with the other lists, entries keep the order in which they appear in the file, so
        /// position in the file is position in the list.
        /// </summary>
        public List<string> arsLoginRejectReasons = new List<string>();
        public string sNeedCloseAnotherLogon = "<Need close another logon>";
        public string sDepositChanged = "<Deposit was changed>";
        public string sNotConnectedInternet = "<You are not connected to the Internet>";
        public List<string> arsRejectReasons = new List<string>();
        public List<string> arOperationNames = new List<string>();
        /// <summary>
        /// A composite format: {0} and {1} are filled in order and {2:F} prints a number in
        /// fixed-point with the culture's default decimal digits, so 1.5 becomes 1.50 under en-US.
        /// When formatted with three arguments, a translation that uses {3} makes the formatting
        /// throw a FormatException.
        /// </summary>
        public string sYouBought = "<You bought {0} {1} in {2:F}>";
        /// <summary>
        /// Takes the same three arguments as sYouBought; a translation may reorder the placeholders
        /// but must keep their numbers.
        /// </summary>
        public string sYouSold = "<You sold {0} {1} in {2:F}>";
        public string sOrderPlaced = "<Order placed>";
        public string sOrderChanged = "<Order changed>";
        public string sOrderRemoved = "<Order removed>";
        public string sOCOOrdersPlaced = "<OCO Orders placed>";
        public string sIfDoneOrdersPlaced = "<If Done Orders placed>";
        public string sPasswordChanged = "<Your password was changed>";
        public string sActive = "<Active>";
        public string sDone = "<Done>";
        public string sCancelled = "<Cancelled>";
        public string sSuspend = "<Suspend>";
        public string sBidLast = "<Bid/Last>";
        public string sAsk = "<Ask>";
        public string sBid = "<Bid>";
        /// <summary>
        /// Shares its default with sH_Percent below, yet each is its own element and is translated
        /// on its own.
        /// </summary>
        public string sPercent = "<Change %>";
        public string sPrevRate1 = "<Prev. rate #1>";
        public string sPrevRate2 = "<Prev. rate #2>";
        public string sMaxRateTime = "<Max rate time>";
        public string sMinRateTime = "<Min rate time>";
        public string sMaxRate = "<Max rate>";
        public string sMinRate = "<Min rate>";
        public string sOpenRate = "<Open rate>";
        public string sDeleteDoneOrder = "<Delete done order>";
        public string sDeleteCancelledOrder = "<Delete cancelled order>";
        public string sReportFrom = "<Report from:>";
        public string sRequest = "<Request>";
        public string sPleaseWait = "<Please wait...>";
        public string sOperationsReport = "<Operations report>";
        public string sDepositAt = "<Deposit at>";
        public string sOperation = "<Operation>";
        public string sCommission = "<Commission>";
        public string sComments = "<Comments>";
        public string sReportTotal = "<Total>";
        public string sOpenPositionsAt = "<Open positions at>";
        public string sErrorChangePassword = "<Error! The confirmation password is not correct.>";
        /// <summary>
        /// The amounts are literal text; nothing in this class links them to any check, so each
        /// translation carries its own copy of them.
        /// </summary>
        public string sErrorChangeDeposit = "<Error! Initial deposit cannot be less than $100 or more than $100000.>";
        public string sSettings = "<Settings>";
        public string sGraphics = "<Graphics>";
        public string sReports = "<Reports>";
        public string sConnectionError = "<Error of connection>";
        public string sECFRetry = "<Retry>";
        /// <summary>
        /// Its default matches sExit, but it is a separate element, so the two can differ in a
        /// translation.
        /// </summary>
        public string sECFExit = "<Exit>";
        public string sECF_Msg_NotConnected = "<Cannot connect to servers, please check your Internet connection>";
        public string sECF_Msg_NotConnectedQuotes = "<'Quotes' server is inaccessible. Continuation of work is impossible.>";
        public string sECF_Msg_NotConnectedData = "<'Data' server is inaccessible. Continuation of work is impossible.>";
        public string sECF_Msg_NotConnectedDealer = "<'Dealer' server is inaccessible. Continuation of work is impossible.>";
        public string sRejectRestrictMessage = "<Action rejected as a result of investor restriction:>";
        /// <summary>
        /// A composite format string: {0} is filled at runtime, so translations must keep that
        /// placeholder.
        /// </summary>
        public string sNotWorkTime = "<Attention! Not work time!\r\n{0}\r\nWork time:\r\nfrom 21:00 sunday to 21:00 friday GMT>";
        public string sCreateNewDemoAccount = "<Create new demo account>";
        /// <summary>
        /// The sH_ entries repeat the rate entries above with shorter defaults, and each is filled
        /// from its own element.
        /// </summary>
        public string sH_Percent = "<Change %>";
        public string sH_PrevRate1 = "<Prev.#1>";
        public string sH_PrevRate2 = "<Prev.#2>";
        public string sH_MaxRateTime = "<Max time>";
        public string sH_MinRateTime = "<Min time>";
        public string sH_MaxRate = "<Max>";
        public string sH_MinRate = "<Min>";
        public string sH_OpenRate = "<Open>";
        public string sZoomIn = "<Zoom in>";
        public string sZoomOut = "<Zoom out>";
        public string sAddIndicator = "<Add indicator>";
        public string sProperties = "<Properties>";
        public string sAlerts = "<Alerts>";
        public string sAddAlert = "<Add>";
        public string sRemoveAlert = "<Remove>";
        public string sSignal = "<Signal>";
        public string sAddNewAlert = "<Add new alert>";
        public string sRemoveAlertQuestion = "<Remove alert>";
        public string sTimeShift = "<Time shift>";
        public string sAverangingPeriod = "<Averanging period>";
        public string sSourceField = "<Source field>";
        public string sColor = "<Color>";
        public string sLineWidth = "<Line width>";
        public string sDelete = "<Delete>";
        public string sShowType = "<Show type>";
        public string sFirstDate = "<First date>";
        public string sColorUp = "<Color up>";
        public string sColorDown = "<Color down>";
        public string sPeriod = "<Period>";
        public string sShortPeriod = "<Short period>";
        public string sLongPeriod = "<Long period>";
        public string sSignalLine = "<Signal line>";
        public string sComponents = "<Components>";
        public string sTicGraphics = "<Tic graphics>";
        public string sMenu = "<Menu>";
        public string sDeleteCancelledDoneOrder = "<Delete done order>";
        public string sInstruments = "<Instruments>";
        public string sNeedExitProgram = "<Restart program to apply this changes>";
        public string sQuotesView = "<Quotes View>";
        public string sQuotesAddDeal = "<Deal>";
        public string sQuotesAddOrder = "<Order>";
        public string sDealChange = "<Change position>";
        public string sOrderCancel = "<Remove order>";
        public string sOrderChange = "<Change order>";
        public string sOrderRemoveExecuted = "<Remove executed order>";
        public string sDeleteOrder = "<Delete order>";
        public string sOrderAdd = "<Add order>";
        public string sDealAdd = "<Add deal>";
        /// <summary>
        /// {0} and {1} are the minimum and maximum lot and must survive translation.
        /// </summary>
        public string sInvalidLot = "<Invalid lot. Min: {0}, Max: {1}>";
        public string sLastCandleIndicator = "<Last candle indicator>";
        public string sNeedUpdate = "<New version available. Install now?>";

        public string sDownloadUpdate = "<Download update>";

        public string sTrendIndicators = "<Trend indicators>";
        public string sOscillators = "<Oscillators>";
        public string sVolatilityIndicators = "<Volatility indicators>";
        public string sOtherIndicators = "<Other indicators>";

        public string sSourceFieldDown = "<Field for botooms>";
        public string sSourceFieldUp = "<Field for tops>";
        /// <summary>
        /// Its default is the field name in brackets, as with the three sErrorForm fields below, so
        /// until a file supplies it the field name itself appears as the text.
        /// </summary>
        public string sReversalParameter = "<sReversalParameter>";
        public string sMethod = "<Method>";
        public string sCheckUpdate = "<Check updates>";
        public string sYShift = "<Y Shift, %>";
        public string sLocator = "<Locator>";

        /// <summary>
        /// The line-study names below are separate elements, one per field, not a list.
        /// </summary>
        public string sLineStudies = "<Line studies>";
        public string sHorizontalLineLS = "<Horizontal line>";
        public string sVerticalLineLS = "<Vertical line>";
        public string sLineLS = "<Line>";
        public string sTextLS = "<Text>";
        public string sFibonacciFanLS = "<Fibonacci fan>";
        public string sFibonacciLevelsLS = "<Fibonacci levels>";
        public string sFibonacciExpancionLS = "<Fibonacci Expancion>";
        public string sChannelLS = "<Channel>";
        public string sRectangleLS = "<Rectangle>";

        public string sChangePasswordForm = "<Create permanent password>";
        public string sAlert = "<For security purposes you must replace your temporary password with a permanent one.>";
        public string sComent = "<Please note that password is case sensitive.>";
        /// <summary>
        /// The limit of 20 is only text; nothing in this class enforces it.
        /// </summary>
        public string sPasswordNote = "<Input new permanent password (maximum 20 symbols)>";
        public string sPasswordConfim = "<Repeat password>";
        public string sOkPwd = "<Confirm password change>";
        public string sCancelPwdChange = "<Cancel>";

        public string sErrorFormName = "<ErrorFormName>";
        public string sErrorFormAlertMessage = "<ErrorFormAlertMessage>";
        public string sErrorFormMessageFromServer = "<ErrorFormMessageFromServer>";

        /// <summary>
        /// Despite the ar prefix these are three plain strings, so a language file needs three
        /// separate elements named arGraphicVariants1, arGraphicVariants2 and arGraphicVariants3
        /// rather than a list.
        /// </summary>
        public string arGraphicVariants1 = "<Candles>";
        public string arGraphicVariants2 = "<Bars>";
        public string arGraphicVariants3 = "<Line>";

        /// <summary>
        /// Static and private, so the serializer skips it; it guards lazy creation in Instance.
        /// </summary>
        private static object lockFlag = new object();
    }
}
