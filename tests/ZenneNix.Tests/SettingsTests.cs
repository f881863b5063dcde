/*
 * Checks what the settings windows depend on: remembered passwords must decrypt back to what was
 * encrypted, a cloned BasicSettingVM must equal its source until one setting changes, JSON text
 * must unescape and indent as expected, and resource keys must give their texts.
 */
using SYNCNELClientCore;
using Xunit;
using ZenneNix.Helper;
using ZenneNix.Model;

namespace ZenneNix.Tests
{
    /// <summary>
    /// What the sign-in and settings windows rest on.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void RememberedPasswordAndProxyCredentialsComeBack()
        {
            // The inputs have spaces and punctuation, non-ASCII text, and the empty string.
            foreach (var secret in new[] { "p@ss word!", "プロキシ", "" })
            {
                Assert.Equal(secret, CryptHelper.CasualDecrypt(CryptHelper.CasualCrypt(secret)));
            }
            // The same letters in reverse order must encrypt differently, so the output depends on
            // character order.
            Assert.NotEqual(CryptHelper.CasualCrypt("pass"), CryptHelper.CasualCrypt("ssap"));
        }

        [Fact]
        public void BasicSettingCloneIsEqualUntilASettingChanges()
        {
            var vm = new BasicSettingVM { FontSize = 20, Color = "#FF8000", CommandPosition = CoomandLayout.Left, Scroll = Scroll.No };
            var clone = vm.Clone();
            Assert.True(clone.Equals(vm));
            Assert.Equal(Scroll.No, clone.Scroll);

            clone.Scroll = Scroll.Yes;
            Assert.False(clone.Equals(vm));
            // A fresh clone is taken so that HorizontalItems is the only difference in the second
            // check.
            clone = vm.Clone();
            clone.HorizontalItems = 5;
            Assert.False(clone.Equals(vm));
        }

        [Fact]
        public void JsonCharacterSequenceUnescapesAndPrettifies()
        {
            Assert.Equal("name: テスト", new JSONCharacterSequence("name: \\u30c6\\u30b9\\u30c8").Unescape());
            // An escaped quote, escaped slashes, a doubled backslash and \n must each become the
            // one character they stand for.
            Assert.Equal("url: \"http://a\\b\"\n", new JSONCharacterSequence("url: \\\"http:\\/\\/a\\\\b\\\"\\n").Unescape());
            // Prettify must indent by four spaces and put each array element on its own line, and
            // leave the comma and brace inside the string x,{ alone. The Replace calls turn every
            // line ending into CRLF before the comparison.
            Assert.Equal("{\r\n    \"a\": [\r\n        1,\r\n        \"x,{\"\r\n    ]\r\n}",
                JSONCharacterSequence.Prettify("{\"a\":[1,\"x,{\"]}").Replace("\r\n", "\n").Replace("\n", "\r\n"));
        }

        [Fact]
        public void ResourceServicesGiveTheTextOfTheirKeys()
        {
            Assert.Equal("Input the voice word for executing this task", ResourceService.Current.GetString("String2100"));
            Assert.Equal("Image File|*.png;*.jpg;*.bmp|Executable File|*.exe", ResourceService.Current.GetString("String2047"));
            // SYMETROCustomControls has its own ResourceService, and its String11 formats to
            // nothing but its argument.
            Assert.Equal("shop", string.Format(SYMETROCustomControls.ResourceService.Current.GetString("String11"), "shop"));
        }
    }
}
