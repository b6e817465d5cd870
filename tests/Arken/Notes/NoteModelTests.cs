/*
 * Tests for the note field model, built from nested categories of fields. Each test builds a small
 * tree with the Add methods, acts on it, and checks the result through AllFields, which lists each
 * field and then the contents of any category it holds. The tests cover ordering and removal, deep
 * copies and CopyProperties, link renaming, presets, and a BinaryFormatter save to a temporary
 * file and load back. Every test starts from a fresh class instance, so the constructor's reset
 * runs before each one.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

namespace Tests.Arken.Notes
{
    /// <summary>
    /// The note field model: a category keeps its fields in order, walks nested categories,
    /// copies deeply, and survives the BinaryFormatter save the note files use.
    /// </summary>
    public class NoteModelTests
    {
        public NoteModelTests()
        {
            // xUnit builds a new instance for every test, so this reset runs before each test
            // rather than once for the class.
            EngineHost.Reset();
        }

        /// <summary>
        /// Builds a text string whose link covers every character, from position 0 to text.Length.
        /// </summary>
        private static DrasavoTextString Linked(string text, string link)
        {
            DrasavoTextString s = new DrasavoTextString(text);
            s.SetLinkAtPosition(link, 0, text.Length);
            return s;
        }

        [Fact]
        public void Fields_keep_their_order_and_the_whole_tree_is_walked()
        {
            var root = new ArkenNoteFieldCategory("");
            var a = root.AddTextField("a");
            var sub = root.AddCategoryField("sub");
            var icon = sub.AddIconField();
            // The index 0 inserts b ahead of a and sub, which moves a to order 1 and sub to order
            // 2.
            var b = root.AddTextField("b", 0);

            Assert.Equal(new[] { 0, 1, 2 }, new[] { root.OrderForNoteField(b), root.OrderForNoteField(a), root.OrderForNoteField(sub) });
            // A category comes just before its own children, so icon follows sub. The order of the
            // root's own fields is b, a, sub.
            Assert.Equal(new ArkenNoteField[] { b, a, sub, icon }, root.AllFields);
            Assert.True(root.NoteFieldTypeExists(typeof(ArkenNoteFieldIcon)));
            Assert.False(root.NoteFieldTypeExists(typeof(ArkenNoteFieldSize)));
            // The icon sits inside sub, so the IconField lookup searches nested categories.
            // SizeField is null because no size field exists anywhere in the tree.
            Assert.Same(icon, root.IconField);
            Assert.Null(root.SizeField);
            Assert.True(sub.NoteFieldInCategoryPath(icon));
            // The check is true only for fields under sub, and a belongs to the root.
            Assert.False(sub.NoteFieldInCategoryPath(a));

            bool removedSeen = false;
            icon.OnNoteFieldRemoved += () => removedSeen = true;
            // The root removes a field that is nested in sub, and the removed field's event fires.
            Assert.True(root.RemoveEntry(icon));
            Assert.True(removedSeen);
            Assert.Equal(0, sub.GetFields.Count);
            // Removing the same field again returns false because it is no longer in the tree.
            Assert.False(root.RemoveEntry(icon));

            root.RemoveEntry(b);
            // Removing b closes the gap, so a moves from order 1 to 0 and sub from 2 to 1.
            Assert.Equal(new[] { 0, 1 }, new[] { root.OrderForNoteField(a), root.OrderForNoteField(sub) });
        }

        [Fact]
        public void A_copy_is_deep_and_CopyProperties_takes_only_the_look()
        {
            var root = new ArkenNoteFieldCategory("");
            var sub = root.AddCategoryField("sub");
            var text = sub.AddTextField("t");
            text.SetTextString(new DrasavoTextString("hello"));
            var stats = root.AddStatBlockField("stats");
            stats.AddStatBlock("HP", ArkenNoteFieldStat.StatFieldType.MinMax);

            var copy = new ArkenNoteFieldCategory(root);
            // In AllFields, index 0 is sub, 1 is the text inside sub, and 2 is the stat block.
            var copiedText = (ArkenNoteFieldText)copy.AllFields[1];
            copiedText.Text.DeleteCharacterFromPosition(0);
            ((ArkenNoteFieldStatCollection)copy.AllFields[2]).AddStatBlock("AC", ArkenNoteFieldStat.StatFieldType.Single);

            Assert.Equal(root.AllFields.Select(f => f.GetType()), copy.AllFields.Select(f => f.GetType()));
            Assert.Equal(root.AllFields.Select(f => f.Name), copy.AllFields.Select(f => f.Name));
            // Edits to the copy's text and stats leave the source unchanged, which shows the copy
            // is deep.
            Assert.Equal("hello", text.Text.ToStringNoFormatting());
            Assert.Single(stats.AllStats);

            var styled = new ArkenNoteFieldText("s");
            styled.SetHeadingColor(Color.red);
            styled.SetShowBorder(false);
            styled.SetBGOpacity(0.5f);
            styled.SetFont("5eText");
            // CopyProperties brings over the look: heading colour, border, background opacity
            // (stored as the alpha of FieldColor) and font. The text content is not copied.
            text.CopyProperties(styled);
            Assert.Equal(Color.red, text.HeadingColor);
            Assert.False(text.ShowBorder);
            Assert.Equal(0.5f, text.FieldColor.a);
            Assert.Equal("5eText", text.Font);
            Assert.Equal("hello", text.Text.ToStringNoFormatting());

            var colouredFolder = new ArkenNoteFieldCategory("x");
            colouredFolder.SetTextColour(Color.green);
            // For a category, the text colour is copied but the name stays the same.
            sub.CopyProperties(colouredFolder);
            Assert.Equal(Color.green, sub.TextColor);
            Assert.Equal("sub", sub.Name);
        }

        [Fact]
        public void ChangeLink_reaches_fields_in_nested_categories()
        {
            var root = new ArkenNoteFieldCategory("");
            var text = root.AddCategoryField("sub").AddTextField("t");
            // The text after the path ("|F|3") must survive the rename, since only the path part
            // is replaced.
            text.SetTextString(Linked("see", "Notes/a.rwmeta|F|3"));
            var spell = root.Add5eSpellBlockField();
            spell.HigherLevelsField.SetLinkAtPosition("Notes/a.rwmeta", 0, 2);
            int updates = 0;
            text.OnUpdateRequired += () => updates++;
            spell.OnUpdateRequired += () => updates++;

            root.ChangeLink("Notes/a.rwmeta", "Notes/b.rwmeta");

            Assert.Equal(new[] { "Notes/b.rwmeta|F|3" }, text.AllLinks());
            Assert.Equal(new[] { "Notes/b.rwmeta" }, spell.AllLinks());
            // Each field whose link changed raises one update, so two fields give 2.
            Assert.Equal(2, updates);
            // The category reports no links of its own, so links are read from each field, as the
            // round-trip test does.
            Assert.Empty(root.AllLinks());
        }

        [Fact]
        public void A_preset_keeps_the_layout_but_not_media_links_or_stat_values()
        {
            var source = new ArkenNoteFieldCategory("");
            var media = source.AddCategoryField("sub").AddMediaField("picture");
            media.SetContent("MyAssets/Media/a.rwmeta");
            var stat = source.AddStatBlockField("stats").AddStatBlock("HP", ArkenNoteFieldStat.StatFieldType.Single);
            stat.SetCurrentValue("12");
            source.AddHorizontalLineField().SetLineThickness(7);

            var preset = new ArkenNoteFieldCategory("");
            preset.CreatePresetFromCategoryField(source);

            // In AllFields, index 0 is sub, 1 is the media field, 2 is the stats and 3 is the
            // line.
            Assert.Equal(source.AllFields.Select(f => f.GetType()), preset.AllFields.Select(f => f.GetType()));
            Assert.Null(((ArkenNoteFieldMedia)preset.AllFields[1]).RelativeContentPath);
            var presetStat = ((ArkenNoteFieldStatCollection)preset.AllFields[2]).AllStats[0].Value;
            Assert.Equal("HP", presetStat.Name);
            // The stat keeps its name, but its current value resets from "12" to "0".
            Assert.Equal("0", presetStat.CurrentValue);
            Assert.Equal(7, ((ArkenNoteFieldHLine)preset.AllFields[3]).LineThickness);
            // Building the preset leaves the source's media path in place.
            Assert.Equal("MyAssets/Media/a.rwmeta", media.RelativeContentPath);
        }

        [Fact]
        public void A_category_with_fields_survives_a_BinaryFormatter_round_trip()
        {
            // A GUID in the folder name keeps test runs from sharing a directory, and the finally
            // block deletes it recursively.
            string folder = Path.Combine(Path.GetTempPath(), "notes-model-" + System.Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                var root = new ArkenNoteFieldCategory("");
                var text = root.AddTextField("t");
                text.SetTextString(Linked("see", "Notes/a.rwmeta"));
                // Handlers that capture a local are not serializable: the events must stay out of
                // the saved graph.
                int fired = 0;
                text.OnUpdateRequired += () => fired++;
                var sub = root.AddCategoryField("sub");
                sub.SetOpen(true);
                sub.AddHorizontalLineField().SetLineThickness(9);
                var icon = sub.AddIconField();
                icon.SetTokenIdentifier("A1");
                icon.OnTokenIdentifierTextChanged += () => fired++;
                root.AddStatBlockDarkVigilField().CreateNewAbilityField();
                root.AddListenerField().SetListenerActive(false);

                string file = Path.Combine(folder, "fields.bin");
                using (var fs = File.Create(file))
                    new BinaryFormatter().Serialize(fs, root);
                ArkenNoteFieldCategory loaded;
                using (var fs = File.OpenRead(file))
                    loaded = (ArkenNoteFieldCategory)new BinaryFormatter().Deserialize(fs);

                // In the loaded AllFields, index 0 is t, 1 is sub, 2 is the line, 3 is the icon, 4
                // is the DarkVigil block and 5 is the listener.
                Assert.Equal(root.AllFields.Select(f => f.GetType()), loaded.AllFields.Select(f => f.GetType()));
                // Only the text field carries a link, so the whole tree yields exactly one.
                Assert.Equal(new[] { "Notes/a.rwmeta" }, loaded.AllFields.SelectMany(f => f.AllLinks()));
                var loadedSub = (ArkenNoteFieldCategory)loaded.AllFields[1];
                Assert.True(loadedSub.Open);
                Assert.Equal(9, ((ArkenNoteFieldHLine)loaded.AllFields[2]).LineThickness);
                // The icon is nested in sub, and the lookup still finds it after loading.
                Assert.Equal("A1", loaded.IconField.TokenIdentifier);
                Assert.Single(((ArkenNoteFieldStatBlockDarkVigil)loaded.AllFields[4]).Abilities);
                Assert.False(loaded.ListenerField.ListenerActive);
                // Root-level order is kept: t is 0 and sub is 1.
                Assert.Equal(1, loaded.OrderForNoteField(loadedSub));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
