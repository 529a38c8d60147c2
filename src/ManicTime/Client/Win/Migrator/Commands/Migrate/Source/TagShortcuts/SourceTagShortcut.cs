/*
 * Holds one tag shortcut read from the source: its tag groups, its notes and its key character,
 * which is '\0' until set.
 */
using System;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source.TagShortcuts
{
    public class SourceTagShortcut
    {
        private string[] tagGroups;
        private string notes;
        private Char key;

        public string[] TagGroups { get => tagGroups; set => tagGroups = value; }
        public string Notes { get => notes; set => notes = value; }
        public Char Key { get => key; set => key = value; }
    }
}
