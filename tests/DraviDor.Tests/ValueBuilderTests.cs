using System;
using System.Collections.Generic;
using System.Threading;
using DraviDor.ReactiveModel;
using LanvoNor;
using Relational2;
using Xunit;

namespace DraviDor.Tests
{
    public class ValueBuilderTests
    {
        [Fact]
        public void MergeFollowsBothInputs()
        {
            var width = new Value<int>(4);
            var height = new Value<int>(3);
            // With CancellationToken.None, the merged value follows its inputs for as long as they
            // live.
            var area = ValueBuilder.Merge(CancellationToken.None, width, height, (w, h) => w * h);

            width.Current = 5;
            height.Current = 2;

            // 5 × 2 = 10 shows that both updates reached the merge.
            Assert.Equal(10, area.Current);
        }

        [Fact]
        public void FromSingleRelationFollowsInsertsOfTheTable()
        {
            var table = new Table(new TableDesc().AddColumn<int>("id").AddColumn<string>("name"));
            table.Insert(new { id = 1, name = "walk" });
            var lifetime = new CancellationTokenSource();
            // "none" is the value used when the relation holds no row.
            var name = ValueBuilder.FromSingleRelation(lifetime.Token, table.Where(x => x.id == 1).Select("name"), "name", "none");
            Assert.Equal("walk", name.Current);

            table.Update(x => x.id == 1, new { name = "run" });
            Assert.Equal("run", name.Current);

            table.Delete(x => x.id == 1);
            // Deleting the row keeps the last value; it does not fall back to "none".
            Assert.Equal("run", name.Current);

            lifetime.Cancel();
            // After the cancel, the new row is not followed.
            table.Insert(new { id = 1, name = "jump" });
            Assert.Equal("run", name.Current);
        }

        [Fact]
        public void AsRelationKeepsOneRowWithTheLatestValue()
        {
            var value = new Value<string>("a");
            var relation = value.AsRelation("letter");
            value.Current = "b";

            Assert.Equal("b", relation.FirstCellOrDefault<string>());
            // A new value replaces the single row; it does not add a second one.
            Assert.Single(relation.Tuples);
        }
    }
}
