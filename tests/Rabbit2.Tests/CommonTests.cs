/*
 * Checks the shared enum helpers, which give a resource name or a letter and fall back to "???"
 * for an undefined value, along with RaceDataModel's tick-backed time properties and one text
 * resource.
 */
using System;
using TalvaLio.Common;
using TalvaLio.Common.Models;
using Xunit;

namespace Rabbit2.Tests
{
    public class CommonTests
    {
        [Fact]
        public void PcTypeNameComesFromTheResourceAndUnknownTypesGiveQuestionMarks()
        {
            Assert.Equal("Regularity", Enums.GetPcTypeName(PcTypes.Regularity));
            Assert.Equal("CH", Enums.GetPcTypeName(PcTypes.CH));
            // 999 is cast to the enum without being one of its members, which is the case that
            // should give the fallback.
            Assert.Equal("???", Enums.GetPcTypeName((PcTypes)999));
        }

        [Fact]
        public void RetiredTypeShortGivesOneLetterOrQuestionMarks()
        {
            Assert.Equal("R", Enums.GetRetiredTypeShort(RetiredTypes.Retired));
            Assert.Equal("S", Enums.GetRetiredTypeShort(RetiredTypes.SuperRally));
            Assert.Equal("D", Enums.GetRetiredTypeShort(RetiredTypes.Disqualified));
            Assert.Equal("???", Enums.GetRetiredTypeShort((RetiredTypes)999));
        }

        [Fact]
        public void RaceDataTimesAreTheTickFieldsAsTimeSpans()
        {
            // 600000000 ticks at 10,000,000 per second is 60 seconds, so StartTime reads as one
            // minute, and a null FinishTimeTicks stays null.
            var race = new RaceDataModel { StartTimeTicks = 600000000, FinishTimeTicks = null, ExtraLimitTimeTicks = TimeSpan.FromHours(2).Ticks };
            Assert.Equal(TimeSpan.FromMinutes(1), race.StartTime);
            Assert.Null(race.FinishTime);
            Assert.Equal(TimeSpan.FromHours(2), race.ExtraLimitTime);
        }

        [Fact]
        public void TextsResourceGivesText()
        {
            // Reads the text straight from the generated resource class.
            Assert.Equal("Cancel", Rabbit2.Resources.Texts.Cancel);
        }
    }
}
