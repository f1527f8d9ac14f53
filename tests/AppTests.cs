/*
 * Pins down by worked examples how CatalogEntry.FromXml reads a nested entry, how FrameTimer
 * counts and formats ticks, how DelayBuffer delays pushed values and how ListViewColumnSorter
 * orders items by column type. Each test builds its own objects. The only shared fixtures are the
 * two ListViewItem fields, which are only read.
 */
using System.Windows.Forms;
using System.Xml;
using App.Catalog;
using App.Dynamics;
using App.Sorting;
using Xunit;

namespace Tests
{
    public class CatalogEntryTests
    {
        [Fact]
        public void FromXmlReadsTheEntryWithItsNestedRouteAndVehicle()
        {
            XmlDocument document = new XmlDocument();
            // The uppercase TITLE, the two file elements, the unknown element and the empty image
            // probe how lenient the reader is. The route and vehicle children come back as nested
            // entries, as entry.Route.Route shows.
            document.LoadXml(
                "<scenario><TITLE>Morning</TITLE><author>A. Author</author><file>a.xml</file><file>b.xml</file><unknown>x</unknown><image/>" +
                "<route><title>Valley</title><file>map.txt</file></route>" +
                "<vehicle><title>Railcar</title><comment>two cars</comment></vehicle></scenario>");

            CatalogEntry entry = CatalogEntry.FromXml(document.DocumentElement);

            Assert.Equal("Morning", entry.Title);
            Assert.Equal("A. Author", entry.Author);
            // With two file elements the later one, b.xml, wins.
            Assert.Equal("b.xml", entry.FilePath);
            // An empty element yields an empty string, not null.
            Assert.Equal(string.Empty, entry.ImageUrl);
            Assert.Equal("Valley", entry.Route.Title);
            Assert.Equal("map.txt", entry.Route.FilePath);
            Assert.Null(entry.Route.Route);
            Assert.Equal("Railcar", entry.Vehicle.Title);
            Assert.Equal("two cars", entry.Vehicle.Comment);
        }
    }

    public class FrameTimerTests
    {
        [Fact]
        public void RateIsClampedAndSetsTheInterval()
        {
            FrameTimer timer = new FrameTimer();
            // The asserts fit Interval = 1000 / Rate with Rate held in 1..500: a new timer has
            // rate 1 and interval 1000, 0 becomes 1, and 1000 becomes 500 with interval 1000 / 500
            // = 2.
            Assert.Equal(1000f, timer.Interval);

            timer.Rate = 0;
            Assert.Equal(1, timer.Rate);
            Assert.Equal(1000f, timer.Interval);

            timer.Rate = 1000;
            Assert.Equal(500, timer.Rate);
            Assert.Equal(2f, timer.Interval);
        }

        [Fact]
        public void AdvanceCountsTheSixtiethsCrossedAndRaisesTick()
        {
            FrameTimer timer = new FrameTimer();
            int ticks = 0;
            timer.Tick += (sender, e) => ticks++;

            // At rate 1 each Advance adds 1 tick, and a sixtieth of a second is 1000 / 60 ≈ 16.67
            // ticks. So 16 steps cross no sixtieth and the 17th crosses the first.
            for (int i = 0; i < 16; i++)
            {
                timer.Advance();
                Assert.Equal(0, timer.TicksLastStep);
            }
            timer.Advance();
            Assert.Equal(1, timer.TicksLastStep);

            // One step at rate 500 adds 500, giving 17 + 500 = 517 ticks. 517 / 16.67 ≈ 31.02, so
            // 31 sixtieths have passed, 30 of them in this step.
            timer.Rate = 500;
            timer.Advance();
            Assert.Equal(517, timer.TotalTicks);
            Assert.Equal(30, timer.TicksLastStep);
            // Tick fires once per Advance rather than once per sixtieth: 16 + 1 + 1 = 18 calls
            // give 18 events.
            Assert.Equal(18, ticks);
        }

        [Fact]
        public void FormatElapsedShowsWholeSecondsAndWrapsHours()
        {
            FrameTimer timer = new FrameTimer();

            // 3725999 ticks are 1 h 2 min 5.999 s; the fraction is dropped, not rounded, giving
            // 01:02:05.
            timer.TotalTicks = 3725999;
            Assert.Equal("01:02:05", timer.FormatElapsed());

            // 25 hours of ticks show as 01 because the hour wraps at 24.
            timer.TotalTicks = 25 * 3600 * 1000;
            Assert.Equal("01:00:00", timer.FormatElapsed());
        }
    }

    public class DelayBufferTests
    {
        [Fact]
        public void OutputGivesTheValuePushedOneDelayEarlier()
        {
            // 200 ms is 12 slots.
            DelayBuffer buffer = new DelayBuffer(200);
            for (int value = 1; value <= 11; value++)
            {
                buffer.Push(value, 1);
                Assert.Equal(0, buffer.Output);
            }
            buffer.Push(12, 1);
            Assert.Equal(1, buffer.Output);
            // Push(13, 2) writes 13 into two slots, over the ones holding 1 and 2, so the oldest
            // value left is 3.
            buffer.Push(13, 2);
            Assert.Equal(3, buffer.Output);

            // Fill sets every slot, so the output is 7 at once.
            buffer.Fill(7);
            Assert.Equal(7, buffer.Output);

            // Shortened to below its index, the buffer starts again empty; below one slot's length it
            // still holds one value.
            buffer.Push(8, 5);
            // After Push(8, 5) the index stands at 7. 10 ms is under one 200 / 12 ≈ 16.7 ms slot,
            // so the buffer shrinks to one slot, below index 7, and is cleared to 0.
            buffer.SetDelay(10);
            Assert.Equal(0, buffer.Output);
            buffer.Push(5, 1);
            Assert.Equal(5, buffer.Output);
        }
    }

    public class ListViewColumnSorterTests
    {
        private static readonly ListViewItem Early = new ListViewItem(new[] { "b", "9", "" });
        private static readonly ListViewItem Late = new ListViewItem(new[] { "a", "10", "2020-05-01" });

        private static ListViewColumnSorter Sorter(int column)
        {
            // The constructor's Text type is overridden per column by SortTypes, indexed by
            // column. Column 1 comparing as numbers shows Compare uses the entry for the sort
            // column.
            ListViewColumnSorter sorter = new ListViewColumnSorter(column, SortOrder.Ascending, ListViewColumnSorter.SortType.Text);
            sorter.SortTypes = new[] { ListViewColumnSorter.SortType.Text, ListViewColumnSorter.SortType.Numeric, ListViewColumnSorter.SortType.Date };
            return sorter;
        }

        [Fact]
        public void EachColumnComparesByItsType()
        {
            Assert.True(Sorter(0).Compare(Early, Late) > 0);
            // As numbers 9 comes before 10, although as text it would come after.
            Assert.True(Sorter(1).Compare(Early, Late) < 0);
            // A blank date sorts first.
            Assert.True(Sorter(2).Compare(Early, Late) < 0);

            // Large numbers of opposite sign keep their order, and a blank number sorts first.
            ListViewItem largest = new ListViewItem(new[] { "", int.MaxValue.ToString(), "" });
            // This case guards the sign: comparing by subtraction would give int.MaxValue − (−1),
            // which wraps to int.MinValue.
            Assert.True(Sorter(1).Compare(largest, new ListViewItem(new[] { "", "-1", "" })) > 0);
            Assert.True(Sorter(1).Compare(new ListViewItem(new[] { "", "", "" }), Early) < 0);
        }

        [Fact]
        public void ChoosingTheSameColumnAgainTogglesTheOrder()
        {
            ListViewColumnSorter sorter = Sorter(1);
            // Choosing the current column again flips Ascending to Descending, which reverses the
            // sign of Compare: 9 against 10 now gives > 0.
            sorter.ColumnIndex = 1;
            Assert.Equal(SortOrder.Descending, sorter.SortOrder);
            Assert.True(sorter.Compare(Early, Late) > 0);

            sorter.ColumnIndex = 1;
            Assert.Equal(SortOrder.Ascending, sorter.SortOrder);

            // Column 2 is chosen twice, which leaves the order Descending, yet moving to column 0
            // gives Ascending. So a newly chosen column always starts Ascending.
            sorter.ColumnIndex = 2;
            sorter.ColumnIndex = 2;
            sorter.ColumnIndex = 0;
            Assert.Equal(SortOrder.Ascending, sorter.SortOrder);

            // None is not toggled by choosing the same column again, and while it holds, Compare
            // returns 0 for any pair.
            sorter.SortOrder = SortOrder.None;
            sorter.ColumnIndex = 0;
            Assert.Equal(SortOrder.None, sorter.SortOrder);
            Assert.Equal(0, sorter.Compare(Early, Late));
        }
    }
}
