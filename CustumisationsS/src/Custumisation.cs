/*
 * Holds one set of per-language branding text and serves embedded logo images. A static
 * constructor fills one CustumisationInformation record per Lang value in the shared static array
 * AllLang, so callers read AllLang[(int)language] once the class has been touched. GetPict maps an
 * image choice to a manifest resource stream from the class's own assembly.
 */
using System;

namespace CustumisationsS
{
    public class Custumisation
    {
        /// <summary>
        /// The values 0, 1 and 2 are used directly as indexes into AllLang, so adding or reordering
        /// members must match LangCount and the assignments in the static constructor.
        /// </summary>
        public enum Lang : byte
        {
            English,
            Russian,
            Chinese
        }

        /// <summary>
        /// Each value maps to exactly one embedded resource name in GetPict.
        /// </summary>
        public enum PictName : byte
        {
            BigLogo,
            SmallLogo,
            Lightning
        }

        /// <summary>
        /// Sizes AllLang. It must equal the number of Lang members, or indexing by the last
        /// language throws IndexOutOfRangeException.
        /// </summary>
        public static int LangCount;
        /// <summary>
        /// Elements are structs, so each starts with all fields null and is filled field by field
        /// in place, not through a copy.
        /// </summary>
        public static CustumisationInformation[] AllLang;        

        /// <summary>
        /// The resource name is scoped by GetType(), so ZigZag resolves as the type's namespace
        /// plus ".Images.ZigZag.PNG", and names are case-sensitive. A value outside the three cases
        /// returns Stream.Null. A listed case whose resource is not embedded returns null from
        /// GetManifestResourceStream. The caller owns the returned stream.
        /// </summary>
        public System.IO.Stream GetPict(PictName nPict)
        {
            System.Reflection.Assembly oAssembly = GetType().Assembly;
            System.IO.Stream oStream = System.IO.Stream.Null;
            switch (nPict)
            {
                case PictName.Lightning:                    
                    oStream = oAssembly.GetManifestResourceStream(GetType(), "Images.ZigZag.PNG");
                    break;
                case PictName.SmallLogo:
                    oStream = oAssembly.GetManifestResourceStream(GetType(), "Images.csLogoFx.png");
                    break;
                case PictName.BigLogo:
                    oStream = oAssembly.GetManifestResourceStream(GetType(), "Images.csBigLogoFx.png");
                    break;
            }

            return oStream;
        }
        /// <summary>
        /// Runs once, before the first use of any static member or instance. Russian is filled
        /// first because the English and Chinese entries copy its short product name.
        /// </summary>
        static Custumisation()
        { 
            LangCount = 3;
            AllLang = new CustumisationInformation[LangCount];
            AllLang[(int)Lang.Russian].qsNameProductCompany = "Торгово-аналитическая биржевая система Румус2";
            AllLang[(int)Lang.Russian].qsNameCompany = "Sample Broker";
            AllLang[(int)Lang.Russian].qsConnectInfo = "Единая справочная служба:" +
                                          "(000) 555-01-00\ne-mail: mail@samplebroker.example" +
                                          "\nТехподдержка: support@samplebroker.example" +
                                          "\nТелефон для связи с дилерами (заключение сделок по телефону):(000) 555-01-01";
            AllLang[(int)Lang.Russian].qsShortNameProduct = "Brivivo2";
            AllLang[(int)Lang.Russian].qsNameSite = "www.samplebroker.example";
            AllLang[(int)Lang.Russian].qsNameSiteForexAddress = "http://www.samplebroker.example";
            AllLang[(int)Lang.Russian].qsCopyRigths = "Все права на торговую марку и имя продукта защищены.";
            AllLang[(int)Lang.Russian].RegisterDemoAccountUrl = "http://pda.samplebroker.example/pda_vaccounts/";
            AllLang[(int)Lang.Russian].DisconnectMessage = "Внимание! Соединение с интернетом потеряно. Повторять попытки соединения?";
            AllLang[(int)Lang.English].qsNameProductCompany = "Trading and Technical Analysis system Brivivo2";
            AllLang[(int)Lang.English].qsNameCompany = "Sample Broker";
            AllLang[(int)Lang.English].qsConnectInfo = "Customer support: "+
                "http://samplebroker-global.example/feedback/" +
                "\nContact phone：+1 (800) 555-0100";
            // Reads the value set for Russian just above, so this line must stay after that
            // assignment.
            AllLang[(int)Lang.English].qsShortNameProduct = AllLang[(int)Lang.Russian].qsShortNameProduct;
            AllLang[(int)Lang.English].qsNameSite = "www.samplebroker-global.example";
            AllLang[(int)Lang.English].qsNameSiteForexAddress = "http://www.samplebroker-global.example";
            AllLang[(int)Lang.English].qsCopyRigths = "All rigths are protect.";
            AllLang[(int)Lang.English].RegisterDemoAccountUrl = "http://www.samplebroker-global.example/forex-demo";
            AllLang[(int)Lang.English].DisconnectMessage = "Attention! Connection with internet was lost. Try again to connect?";
            // These five local labels feed only the String.Format call for the Chinese contact
            // text below.
            string nameSales = "销售部";
            string nameSuport = "客户服务";
            string telephon = "联系电话";
            string whyPhone = "通过电话进行下单";
            string nameOfSystem = "交易分析平台";
            // Depends on the Russian short name being set above. The result is "Brivivo2" followed
            // by the Chinese system name, with no separator.
            AllLang[(int)Lang.Chinese].qsNameProductCompany = AllLang[(int)Lang.Russian].qsShortNameProduct + nameOfSystem;
            AllLang[(int)Lang.Chinese].qsNameCompany = "Sample Broker";
            string endl = "\n";
            // {0} is the newline and {1} to {4} are the labels. The result is three lines: a sales
            // contact, a support contact, and a phone number followed by the ordering-by-phone
            // note in full-width parentheses.
            AllLang[(int)Lang.Chinese].qsConnectInfo =
               String.Format("{1}：sales@samplebroker-cn.example{0}{2}：support@samplebroker-cn.example{0}{3}：+86 (0)755-55500000 （{4}）",
                             endl, 
                             nameSales,
                             nameSuport,
                             telephon,
                             whyPhone );
            AllLang[(int)Lang.Chinese].qsShortNameProduct = "Brivivo2";
            AllLang[(int)Lang.Chinese].qsNameSiteForexAddress = "http://www.samplebroker-cn.example";
            AllLang[(int)Lang.Chinese].qsNameSite = "www.samplebroker-cn.example";
            AllLang[(int)Lang.Chinese].qsCopyRigths = "All rigths are protect.";
            AllLang[(int)Lang.Chinese].RegisterDemoAccountUrl = "http://www.samplebroker-cn.example/forex-demo-cn";
            AllLang[(int)Lang.Chinese].DisconnectMessage = "注意！网络中断。请重新链接。";
        }
    }

    /// <summary>
    /// Holds one language's display strings. Because it is a value type, copying an element of
    /// AllLang into a local and changing it leaves the array unchanged.
    /// </summary>
    public struct CustumisationInformation
    {
        public string qsNameProductCompany;
        public string qsNameCompany;
        public string qsConnectInfo;
        public string qsShortNameProduct;
        public string qsNameSite;
        public string qsNameSiteForexAddress;
        public string qsCopyRigths;
        public string RegisterDemoAccountUrl;
        public string DisconnectMessage;
    }
}
