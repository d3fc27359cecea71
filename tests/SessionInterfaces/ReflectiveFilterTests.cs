/*
 * Checks ReflectiveFilter, which picks items of a list by criteria that each name a member, a
 * value and a comparison, joined by And or Or operands.
 */
using System;
using System.Collections.Generic;
using sessioninterfaces.Filter;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class ReflectiveFilterTests
    {
        /// <summary>
        /// Name is a property and Changes is a field, so the filter reaches members of both kinds
        /// by name.
        /// </summary>
        public class Server
        {
            public string Name { get; set; }
            public int Changes;
        }

        private static readonly List<Server> Servers = new List<Server>
        {
            new Server { Name = "a", Changes = 1 },
            new Server { Name = "b", Changes = 5 },
            new Server { Name = "c", Changes = 9 }
        };

        private static List<string> Names(List<Server> servers)
        {
            return servers.ConvertAll(s => s.Name);
        }

        [Fact]
        public void AndCriteriaMustAllHold()
        {
            ReflectiveFilter<Server, List<Server>> filter = new ReflectiveFilter<Server, List<Server>>();
            filter.AddFilter("Changes", 1, FilterClause.Greater);
            filter.AddFilter("Name", "c", FilterClause.IsNotEqualTo);
            // Changes > 1 leaves b and c, and Name not equal to "c" then leaves only b.
            Assert.Equal(new[] { "b" }, Names(filter.Filter(Servers)));
        }

        [Fact]
        public void MetOrCriterionAcceptsTheItem()
        {
            ReflectiveFilter<Server, List<Server>> filter = new ReflectiveFilter<Server, List<Server>>();
            // The Or operand on this criterion lets an item through when either this criterion or
            // the next one holds.
            filter.AddFilter("Name", "a", FilterClause.Equals, FilterOperand.Or);
            filter.AddFilter("Changes", 9, FilterClause.Less);
            // a matches by name, and b matches because 5 < 9; c has 9, which is not less than 9.
            Assert.Equal(new[] { "a", "b" }, Names(filter.Filter(Servers)));
        }

        [Fact]
        public void EachCallGivesOnlyItsOwnMatches()
        {
            ReflectiveFilter<Server, List<Server>> filter = new ReflectiveFilter<Server, List<Server>>();
            filter.AddFilter("Changes", 5, FilterClause.Equals);
            Assert.Single(filter.Filter(Servers));
            // The second call again returns one item, so matches from the first call are not
            // carried over.
            Assert.Equal(new[] { "b" }, Names(filter.Filter(Servers)));
        }

        [Fact]
        public void WithoutCriteriaTheInputItselfIsReturned()
        {
            // With no criteria, the same list instance comes back rather than a copy.
            Assert.Same(Servers, new ReflectiveFilter<Server, List<Server>>().Filter(Servers));
        }

        [Fact]
        public void UnknownMemberIsAnInvalidCriterion()
        {
            ReflectiveFilter<Server, List<Server>> filter = new ReflectiveFilter<Server, List<Server>>();
            filter.AddFilter("Owner", "x", FilterClause.Equals);
            // Adding a criterion on a member that Server lacks succeeds; the failure comes only
            // when Filter runs.
            Assert.Throws<NullReferenceException>(() => filter.Filter(Servers));
        }
    }
}
