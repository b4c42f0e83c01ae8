/*
 * Tests ModuleList, built through a small helper that adds modules in the given order. They check
 * three behaviours: name lookup in an unsorted list, Merge splitting another list into new and
 * already known modules, and RemoveNonActive filtering by status.
 */
using Entities;
using Xunit;

namespace PocketCoder.Tests
{
    public class ModuleListTests
    {
        /// <summary>
        /// Builds a list by calling Add for each module in the order passed, so the tests control
        /// the order the list sees.
        /// </summary>
        private static ModuleList List(params Module[] modules)
        {
            ModuleList list = new ModuleList();
            foreach (Module m in modules) list.Add(m);
            return list;
        }

        [Fact]
        public void ContainsFindsModulesByNameInAnyOrder()
        {
            // The names are added out of alphabetical order, so lookup must not depend on sorted
            // insertion.
            ModuleList list = List(new Module("zeta"), new Module("alpha"), new Module("mid"));

            Assert.True(list.Contains("alpha"));
            Assert.True(list.Contains("zeta"));
            Assert.False(list.Contains("beta"));
            // IndexOf returns a position that the indexer accepts, so the two together give back
            // the module itself.
            Assert.Equal("mid", list[list.IndexOf("mid")].Name);
        }

        [Fact]
        public void MergeTakesOverNewModulesAndGivesBackTheKnownOnes()
        {
            ModuleList list = List(new Module("a"));
            ModuleList other = List(new Module("b"), new Module("a"), new Module("c"));

            // From the assertions, Merge moves the modules that the list lacks (b, c) into it and
            // returns the ones it already had (a) as a separate list.
            ModuleList rest = list.Merge(other);

            Assert.Equal(3, list.Count);
            Assert.True(list.Contains("b") && list.Contains("c"));
            Assert.Equal("a", rest[0].Name);
            Assert.Equal(1, rest.Count);
            // When no module of the other list is already known, Merge returns null rather than an
            // empty list.
            Assert.Null(List().Merge(List(new Module("x"))));
        }

        [Fact]
        public void RemoveNonActiveKeepsOnlyActiveModules()
        {
            // Only b and d are ACTIVE; STOPPED and ERROR modules both count as non-active.
            ModuleList list = List(new Module("a", ModuleMode.MAIN, ModuleStatus.STOPPED), new Module("b", ModuleMode.MAIN, ModuleStatus.ACTIVE),
                new Module("c", ModuleMode.MAIN, ModuleStatus.ERROR), new Module("d", ModuleMode.MAIN, ModuleStatus.ACTIVE));

            list.RemoveNonActive();

            Assert.Equal(2, list.Count);
            Assert.True(list.Contains("b") && list.Contains("d"));
        }
    }
}
