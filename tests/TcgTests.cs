/*
 * Checks that a Tcg wrapper keeps its point list in step with the TCG points of a one-beam
 * instrument. xUnit builds a new instance for each test, so every test gets its own instrument,
 * Tcg and instrument point collection from the constructor. The tests add points through the
 * wrapper and compare them with the instrument's points. They also cover a full curve, a type
 * change that reloads the curve, and a point that belongs to no curve.
 */
using System;
using System.Linq;
using OlympusNDT.Instrumentation.NET;
using OlympusNDT.Instrumentation.Wpf;
using Xunit;

namespace Instrumentation.Wpf.Tests
{
    public class TcgTests
    {
        /// <summary>
        /// Tells whether the curve released it.
        /// </summary>
        private class DisposedPoint : TcgPoint
        {
            /// <summary>
            /// Set by the override before base.Dispose runs, so a test can see that the curve
            /// released this point.
            /// </summary>
            public bool Disposed;

            public override void Dispose()
            {
                this.Disposed = true;
                base.Dispose();
            }
        }

        private readonly IBeamSet _instrument = new IBeamSet("Test", 1, 0);
        private readonly Tcg _tcg;
        private readonly ITcgPointCollection _instrumentPoints;

        public TcgTests()
        {
            // Only the first beam's Tcg is kept; the instrument's own point collection below is
            // read directly to check it.
            this._tcg = new BeamSet(this._instrument)._Beams[0].Tcg;
            this._instrumentPoints = this._instrument.GetBeam(0).GetTcg().GetTcgPointCollection();
        }

        [Fact]
        public void AddedPointsAreMadeOnTheInstrumentAndClearRemovesThem()
        {
            // A gain of 1000 is expected to come back lowered. The checks below require the point
            // object to hold the instrument's gain afterwards.
            TcgPoint point = new TcgPoint { Position = 100, Gain = 1000 };
            this._tcg._TcgPoints.Add(new TcgPoint { Position = 0, Gain = 6 });
            this._tcg._TcgPoints.Add(point);

            Assert.Equal(2u, this._instrumentPoints.GetCount());
            Assert.True(point.Gain < 1000);
            Assert.Equal(this._instrumentPoints.GetTcgPoint(1).GetGain(), point.Gain);

            // Clear must remove the instrument points too, leaving a count of 0.
            this._tcg._TcgPoints.Clear();
            Assert.Equal(0u, this._instrumentPoints.GetCount());
        }

        [Fact]
        public void AFullCurveTakesNoMorePointsAndRemovingOneThrows()
        {
            // One hundred points are added. The range check that follows needs the instrument to
            // accept at least one and refuse at least one.
            for (int i = 0; i < 100; ++i)
            {
                this._tcg._TcgPoints.Add(new TcgPoint { Position = i, Gain = 1000 });
            }

            Assert.InRange(this._instrumentPoints.GetCount(), 1u, 99u);
            // The point the instrument refused keeps its own gain: it has no instrument point.
            Assert.Equal(1000, this._tcg._TcgPoints.Last().Gain);
            // Removing a single point is expected to throw, while Clear in the first test works.
            Assert.Throws<NotImplementedException>(() => this._tcg._TcgPoints.RemoveAt(0));
        }

        [Fact]
        public void ATypeChangeThatLowersGainsReloadsTheCurveOnce()
        {
            DisposedPoint dropped = new DisposedPoint { Position = 100, Gain = 1000 };
            this._tcg._TcgPoints.Add(new TcgPoint { Position = 0, Gain = 6 });
            this._tcg._TcgPoints.Add(dropped);
            // Read after adding, so this is the instrument's adjusted gain and not the 1000 that
            // was passed in.
            double before = this._tcg._TcgPoints[1].Gain;

            // After the switch, the old second point must be disposed and the list must still hold
            // two points. Each point's gain must match the instrument's, and the second gain must
            // be lower than before.
            this._tcg.Type = ITcg.Type.Digital;

            Assert.True(dropped.Disposed);
            Assert.Equal(2, this._tcg._TcgPoints.Count);
            Assert.True(this._tcg._TcgPoints[1].Gain < before);
            for (uint i = 0; i < 2; ++i)
            {
                Assert.Equal(this._instrumentPoints.GetTcgPoint(i).GetGain(), this._tcg._TcgPoints[(int)i].Gain);
            }
        }

        [Fact]
        public void APointWithoutAnInstrumentPointKeepsItsValuesLocally()
        {
            // A point that was never added to a curve starts at 0 and keeps whatever is set on it.
            TcgPoint point = new TcgPoint();
            Assert.Equal(0, point.Gain);
            Assert.Equal(0, point.Position);

            point.Gain = 12;
            point.Position = 30;

            Assert.Equal(12, point.Gain);
            Assert.Equal(30, point.Position);
        }
    }
}
