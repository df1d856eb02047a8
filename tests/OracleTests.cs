/*
 * Tests the oracle conversation code two ways: scripted SS and SL meetings, and OracleHooks's
 * static methods called by reflection on conversations built against the realized SL_AI oracle.
 * The static constructor writes text files into a unique temp folder and registers the "Yes"
 * condition once. Load puts that folder first in AssetManager.searchFolders only while the loader
 * runs, then turns the conversation's events into text or "WAIT". The language changed by one test
 * is restored in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using Xunit;

namespace TheCosmospectre.Tests
{
    public class OracleTests
    {
        // The loader and the registers are public members of an internal class: reached by reflection.
        private static readonly Type Hooks = typeof(Plugin).Assembly.GetType("TheCosmospectre.Hooks.OracleHooks");
        /// <summary>
        /// A GUID in the name keeps each run's files apart; nothing in this class deletes the
        /// folder.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "cosmospectre-oracle-" + Guid.NewGuid());

        static OracleTests()
        {
            // English holds Rules and Sections, French only French.txt, so any other file asked
            // for under French must come from the English folder.
            var eng = Directory.CreateDirectory(Path.Combine(Folder, "text/oracle/Cosmospectre/text_eng")).FullName;
            var fre = Directory.CreateDirectory(Path.Combine(Folder, "text/oracle/Cosmospectre/text_fre")).FullName;
            // Lines are "text|0|1"; the IF blocks test conditions: "&" must need both names, "/"
            // either, and "Nope" is never registered. With only "Yes" true, and-true, or-true and
            // unknown-else are picked, then the WAIT.
            File.WriteAllLines(Path.Combine(eng, "Rules.txt"), [
                "IF|&|Yes|Yes", "and-true|0|1", "ELSE", "and-false|0|1", "END",
                "IF|&|Yes|Nope", "and-wrong|0|1", "ELSE|/|Nope|Yes", "or-true|0|1", "ELSE", "else-wrong|0|1", "END",
                "IF|Nope", "unknown|0|1", "ELSE", "unknown-else|0|1", "END",
                "WAIT|5"]);
            // A line starting with '^' opens a section: the first section has two lines, the
            // second and third one each.
            File.WriteAllLines(Path.Combine(eng, "Sections.txt"), ["^one-a|0|1", "one-b|0|1", "^two|0|1", "^three|0|1"]);
            File.WriteAllLines(Path.Combine(fre, "French.txt"), ["bonjour|0|1"]);
            // Registered once for the class; the delegate ignores its conversation and returns
            // true.
            Hooks.GetMethod("RegisterCondition").Invoke(null, ["Yes", new Func<Conversation, bool>(_ => true)]);
        }

        private static SLOracleBehaviorHasMark.MoonConversation NewConversation()
        {
            // Loading SL_AI realizes that room, so its update list holds the Oracle; the cast
            // requires its behavior to be SLOracleBehaviorHasMark.
            HostRun.Play("save karma=3 collect=SU,HI", "game SL_AI 10 5");
            var oracle = Host.game.world.GetAbstractRoom("SL_AI").realizedRoom.updateList.OfType<Oracle>().First();
            return new SLOracleBehaviorHasMark.MoonConversation(new Conversation.ID("Test"), (SLOracleBehaviorHasMark)oracle.oracleBehavior,
                SLOracleBehaviorHasMark.MiscItemType.NA);
        }

        private static string[] Load(string file, char? start = null, int index = -1)
        {
            var conv = NewConversation();
            // Index 0 makes the temp folder win over every other search folder; the finally
            // removes it so no other test sees these files.
            AssetManager.searchFolders.Insert(0, Folder);
            try
            {
                // start and index go through as the split character and section; null and -1 load
                // the whole file, while a split character with -1 picks a random section, as the
                // Sections test shows.
                Hooks.GetMethod("LoadTextFromCustomFile").Invoke(null, [conv, file, start, index]);
            }
            finally
            {
                AssetManager.searchFolders.Remove(Folder);
            }
            // Any event that is not a TextEvent becomes the literal "WAIT", so WAIT|5 shows up as
            // that string.
            return conv.events.Select(e => e is Conversation.TextEvent t ? t.text : "WAIT").ToArray();
        }

        [Fact]
        public void FirstSSMeetingPlaysTheTalkGivesTheMarkAndPlaysTheAfterTalk()
        {
            var output = HostRun.Play("save karma=3 collect=SU,HI", "game SS_AI 10 5", "frames 600");
            // IndexOf of each phrase; all four must be found and appear in this order, so the
            // talk, the mark and the after-talk come in sequence.
            var lines = new[] { "[Oracle] A visitor", "There are 14 regions", "* gives the mark *", "[Oracle] There. Now you can hear me" }
                .Select(l => output.IndexOf(l)).ToArray();
            Assert.DoesNotContain(-1, lines);
            Assert.Equal(lines.OrderBy(i => i), lines);
            var save = Host.game.GetStorySession.saveState;
            Assert.True(save.deathPersistentSaveData.theMark);
            Assert.Equal(1, save.miscWorldSaveData.SSaiConversationsHad);

            // With every region gathered there is no region left to name.
            output = HostRun.Play("save karma=3 collect=" + string.Join(",", Plugin.AllCollectRegion), "game SS_AI 10 5", "frames 600");
            // With every region collected the count reaches 0 and the host logs no error.
            Assert.DoesNotContain("[Host] error", output);
            Assert.Contains("There are 0 regions", output);
        }

        [Fact]
        public void SLPlaysItsFirstTalkThenTheNormalTalk()
        {
            // savegame then reload starts a second session, so the second talk has to come from
            // saved state.
            var output = HostRun.Play("save karma=3 den=SL_AI collect=SU,HI", "game", "frames 300", "savegame", "reload", "frames 300");
            var first = output.IndexOf("[Oracle] Oh... hello.");
            Assert.True(first >= 0);
            Assert.True(output.IndexOf("[Oracle] Welcome back, little wanderer. 14 regions are still waiting.") > first);
        }

        [Fact]
        public void ConditionsPickTheirBranchesAndUnknownNamesAreFalse()
        {
            Assert.Equal(["and-true", "or-true", "unknown-else", "WAIT"], Load("Rules"));
        }

        [Fact]
        public void ReplaceTextLeavesAnUnknownPlaceholderAndReplacesTheRest()
        {
            var conv = NewConversation();
            // An unknown key keeps its braces; {CollectRM} becomes 14 for the SU,HI save
            // NewConversation sets up. Empty text comes back empty.
            Assert.Equal("{Nope} then 14", Hooks.GetMethod("ReplaceText").Invoke(null, [conv, "{Nope} then {CollectRM}"]));
            Assert.Equal("", Hooks.GetMethod("ReplaceText").Invoke(null, [conv, ""]));
        }

        [Fact]
        public void SectionsAreChosenAtRandomOrByIndex()
        {
            // Forty random loads must reach all three sections and nothing else; a section's lines
            // are joined by commas, so the first appears as "one-a,one-b".
            var seen = Enumerable.Range(0, 40).Select(_ => string.Join(",", Load("Sections", '^'))).Distinct().OrderBy(s => s);
            Assert.Equal(["one-a,one-b", "three", "two"], seen);
            // Index 0 gives the first section, index 1 the second.
            Assert.Equal(["one-a", "one-b"], Load("Sections", '^', 0));
            Assert.Equal(["two"], Load("Sections", '^', 1));
        }

        [Fact]
        public void OtherLanguagesFallBackToEnglishAndAMissingFileIsShown()
        {
            var translator = Host.rainWorld.inGameTranslator;
            translator.currentLanguage = new InGameTranslator.LanguageID("French");
            try
            {
                Assert.Equal(["bonjour"], Load("French"));
                // Sections.txt exists only in English, so under French index 2 still gives "three"
                // from there.
                Assert.Equal(["three"], Load("Sections", '^', 2));
                // When no folder has the file, the loader emits a single text event naming the
                // English path.
                Assert.Equal(["Can't find conversation file At text/oracle/Cosmospectre/text_eng/Nope.txt"], Load("Nope"));
            }
            finally
            {
                // Put back so later tests read English text.
                translator.currentLanguage = InGameTranslator.LanguageID.English;
            }
        }

        [Fact]
        public void PromptLoadsOnlyTheSectionItsIndexPicks()
        {
            var prompt = new HUD.TextPrompt(null);
            var ended = false;
            // Each call appends its section's messages: index 0 adds one, index 1 another; the
            // callback given to the first call has run once both return.
            prompt.LoadCustomMessage("Tutorial", () => ended = true, splitChar: '^', index: 0);
            prompt.LoadCustomMessage("Tutorial", splitChar: '^', index: 1);
            Assert.True(ended);
            Assert.Equal(2, prompt.messages.Count);
            Assert.StartsWith("A rock.", prompt.messages[0].text);
            Assert.StartsWith("A spear.", prompt.messages[1].text);
            Assert.Equal(150, prompt.messages[1].time);
            // Without a split character the whole Tutorial file loads, taking the list from 2 to 7
            // messages.
            prompt.LoadCustomMessage("Tutorial");
            Assert.Equal(7, prompt.messages.Count);
        }
    }
}
