/*
 * Checks command-line parsing and the support redirect address. Parse runs the arguments through a
 * fresh CmdLineParser, whose indexer gives a switch's values as an ArrayList and null for a switch
 * not given.
 */
using System.Collections;
using System.Globalization;
using PelvaNia.Utils;
using Xunit;

namespace PelvaNia.Tests
{
    public class AppTests
    {
        static CmdLineParser Parse(params string[] args)
        {
            CmdLineParser parser = new CmdLineParser();
            parser.ProcessCommandLine(args);
            return parser;
        }

        [Fact]
        public void LaunchKeyGivesTheTaskToNavigateTo()
        {
            // The argument after a switch becomes its value.
            CmdLineParser parser = Parse("/launch", "449C3C1A-1A04-49d2-A69F-4A53A4D8F199");

            Assert.Equal(new ArrayList { "449C3C1A-1A04-49d2-A69F-4A53A4D8F199" }, (ArrayList)parser["launch"]);
            Assert.Null(parser["@"]);
        }

        [Fact]
        public void AtFileIsListedUnderAt()
        {
            // The leading @ is dropped from the path.
            CmdLineParser parser = Parse("@C:\\Images\\disc.iso");

            Assert.Equal(new ArrayList { "C:\\Images\\disc.iso" }, (ArrayList)parser["@"]);
            Assert.Null(parser["launch"]);
        }

        [Fact]
        public void SupportMenuOpensTheSupportRedirect()
        {
            // The lang parameter follows the current UI culture, so the test holds under any
            // culture.
            Assert.Equal("http://www.valletra.com/redirect.aspx?type=Support&lang=" + CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName,
                Functions.CreateRedirectURL("Support"));
        }
    }
}
