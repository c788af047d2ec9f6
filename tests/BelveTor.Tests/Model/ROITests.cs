/*
 * Checks ROI shapes and their rules. The rule presets clamp positions, sizes and rotation into
 * their ranges, while the shapes themselves throw on values they cannot hold. Clones can be moved
 * by their centre without changing the source. Path and bead rules copy from a received instance.
 * The perspective transform maps a point and maps it back, and Angle wraps degrees into half
 * turns.
 */
using System.Collections.Generic;
using BelveTor.Model.Common;
using BelveTor.Model.Dictionary;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// ROI shapes against their rules, bead and path rules, the perspective transform, lines
    /// and angles.
    /// </summary>
    public class ROITests
    {
        [Fact]
        public void ShapeIsValidatedAgainstItsRules()
        {
            // The out-of-bounds asserts below fix this preset's limits: 3000 in X becomes 2400,
            // -900 in Y becomes -600, width 10 rises to 32 and height 5000 falls to 2000.
            ROIShapeRules rules = ROIShapeRules.Create2MPRulesSearch();
            Assert.Contains(ROIShapeType.Rectangle, rules.AllowedShapes);

            // In bounds: every value passes unchanged.
            var inside = new ROIRectangle { Corner = new XYPoint(100, 50), Width = 200, Height = 100, RotationAngle = 30 };
            var validated = new ROIRectangle
            {
                Corner = new XYPoint(rules.ValidateX(inside.Corner.X), rules.ValidateY(inside.Corner.Y)),
                Width = rules.ValidateWidth(inside.Width),
                Height = rules.ValidateHeight(inside.Height),
                RotationAngle = rules.ValidateRotationDeg(inside.RotationAngle)
            };
            // This passes only if every Validate call returned its in-range input unchanged, so
            // validation must not disturb values that already fit.
            Assert.Equal(inside, validated);

            // Out of bounds: each value is brought back inside the rules.
            Assert.Equal(2400.0, rules.ValidateX(3000));
            Assert.Equal(-600.0, rules.ValidateY(-900));
            Assert.Equal(32.0, rules.ValidateWidth(10));
            Assert.Equal(2000.0, rules.ValidateHeight(5000));
            // Rotation first drops whole turns and is then held to the preset's range: 450.5 less
            // 360 is 90.5, and -450 plus 360 is -90, both of which the preset accepts.
            Assert.Equal(90.5, rules.ValidateRotationDeg(450.5), 3);
            Assert.Equal(-90.0, rules.ValidateRotationDeg(-450), 3);

            // The shape itself refuses sizes and angles it cannot hold.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => inside.Width = 0);
            Assert.Throws<System.ArgumentOutOfRangeException>(() => inside.RotationAngle = 361);
        }

        /// <summary>
        /// Rounding applies only when IntegerBased is set and the modulus is 1, so 40.2 becomes 41
        /// in the middle case. With modulus 2, or with IntegerBased off, 40.2 comes back as given.
        /// </summary>
        [Theory]
        [InlineData(false, 1, 40.2, 40.2)]
        [InlineData(true, 1, 40.2, 41.0)]
        [InlineData(true, 2, 40.2, 40.2)]
        public void IntegerBasedRulesRoundUpOnlyWithUnitModulus(bool integerBased, int modulus, double desired, double expected)
        {
            ROIShapeRules rules = ROIShapeRules.Create2MPRulesSearch();
            rules.IntegerBased = integerBased;
            rules.IntegerModulusWidth = modulus;
            rules.IntegerModulusHeight = modulus;

            Assert.Equal(expected, rules.ValidateWidth(desired));
            Assert.Equal(expected, rules.ValidateHeight(desired));
            // X follows the same rounding, although this test sets only the width and height
            // moduli.
            Assert.Equal(expected, rules.ValidateX(desired));
        }

        [Fact]
        public void MaskRulesStopRotationAtZero()
        {
            // The mask preset clamps rotation from below at 0, so -10 becomes 0, while 370 still
            // wraps by a whole turn to 10.
            ROIShapeListRules rules = ROIShapeListRules.Create2MPRulesMask();

            Assert.Equal(0.0, rules.ValidateRotationDeg(-10));
            Assert.Equal(10.0, rules.ValidateRotationDeg(370), 3);
        }

        /// <summary>
        /// Supplies one shape of each kind. The line's ends are 100 apart on the same Y with width
        /// 5, so the move test below can check that length and width survive.
        /// </summary>
        public static IEnumerable<object[]> Shapes()
        {
            yield return new object[] { new ROIRectangle { Corner = new XYPoint(10, 20), Width = 100, Height = 50 } };
            var line = new ROILine { Width = 5 };
            line.Start.Set(new XYPoint(10, 20));
            line.End.Set(new XYPoint(110, 20));
            yield return new object[] { line };
            var arc = new ROIArc { Radius = 40, StartAngleDegrees = 10, EndAngleDegrees = 80 };
            arc.Center.Set(new XYPoint(60, 45));
            yield return new object[] { arc };
        }

        [Theory]
        [MemberData(nameof(Shapes))]
        public void CloneMovedByItsCentreLeavesTheSourceAndKeepsItsShape(ROIShape source)
        {
            // As a tool adds a mask: clone the last shape and move the copy 10 right and 10 down.
            string before = source.ToString();
            // The centre is copied here so the later checks compare against the value it had
            // before the clone was moved.
            XYPoint sourceCenter = new XYPoint(source.Center);
            ROIShape copy = source.Clone();
            XYPoint newCenter = copy.Center;
            newCenter.X += 10;
            newCenter.Y += 10;
            // The centre is read, shifted and written back as a whole. The asserts on the source
            // prove this write moves only the clone, so Clone must not share point objects with
            // its source.
            copy.Center = newCenter;

            Assert.Equal(source.ShapeType, copy.ShapeType);
            Assert.True(new XYPoint(sourceCenter.X + 10, sourceCenter.Y + 10).DoesMatch(copy.Center));
            Assert.True(sourceCenter.DoesMatch(source.Center));
            Assert.Equal(before, source.ToString());
            if (copy is ROILine movedLine)
            {
                // Moving by the centre translates the line: both ends shift by the same amount, so
                // the length stays 100 and the width stays 5.
                Assert.Equal(100.0, movedLine.End.X - movedLine.Start.X);
                Assert.Equal(5u, movedLine.Width);
            }
            if (copy is ROIRectangle movedRectangle)
            {
                Assert.Equal(100.0, movedRectangle.Width);
                // The rectangle moves through its corner: (10, 20) shifted by 10 and 10 gives (20,
                // 30), and the width is kept.
                Assert.True(new XYPoint(20, 30).DoesMatch(movedRectangle.Corner));
            }
        }

        [Fact]
        public void BeadAndPathRulesCopyIntoTheirOwnLists()
        {
            ROIPathRules pathRules = ROIPathRules.Create2MPRulesDefault();
            List<ROIShapeType> allowedPaths = pathRules.AllowedPaths;
            var received = new ROIPathRules { Meaning = ROIMeaningType.LOCATE, MaximumWidth = 64, MergeAngleDegrees = 5 };
            received.AllowedPaths.Add(ROIShapeType.ArcPath);
            received.BoundingBox.X = -10;
            received.BoundingBox.Width = 500;

            // Copy refills the rules' existing AllowedPaths list instead of replacing it. Single
            // shows the preset's entries were cleared, leaving only ArcPath.
            pathRules.Copy(received);

            Assert.Same(allowedPaths, pathRules.AllowedPaths);
            Assert.Equal(ROIShapeType.ArcPath, Assert.Single(pathRules.AllowedPaths));
            Assert.Equal(ROIMeaningType.LOCATE, pathRules.Meaning);
            Assert.Equal(64.0, pathRules.MaximumWidth);
            Assert.Equal(5u, pathRules.MergeAngleDegrees);
            Assert.Equal(-10.0, pathRules.BoundingBox.X);
            Assert.Equal(500.0, pathRules.BoundingBox.Width);

            // Bead rules take the received sample-rate list itself.
            ROIBeadRules beadRules = ROIBeadRules.Create2MPRulesDefault();
            var receivedBead = ROIBeadRules.Create2MPRulesDefault();
            receivedBead.MaxClickCount = 4;
            receivedBead.MaximumX = 640;
            beadRules.Copy(receivedBead);
            Assert.Equal(4u, beadRules.MaxClickCount);
            Assert.Equal(640f, beadRules.MaximumX);
            // Bead rules differ from path rules: after Copy they hold the received SampleRates
            // list itself, not a copy of its items.
            Assert.Same(receivedBead.SampleRates, beadRules.SampleRates);
        }

        [Fact]
        public void PerspectiveTransformMapsAndMapsBack()
        {
            var transform = new PerspectiveTransform();
            Assert.True(transform.isUnity);
            // A new transform is the identity, so (3, 4) maps to itself.
            Assert.True(new XYPoint(3, 4).DoesMatch(transform.apply(new XYPoint(3, 4))));

            // Scale by 2 and move by (10, 20), with a perspective term in w.
            Assert.True(transform.SetPerspectiveTransform(new[] { 2f, 0f, 0.01f, 0f, 2f, 0f, 10f, 20f, 1f }));
            Assert.False(transform.isUnity);
            XYPoint mapped = transform.apply(new XYPoint(3, 4));
            Assert.Equal(16 / 1.03, mapped.X, 4);
            Assert.Equal(28 / 1.03, mapped.Y, 4);
            // The reverse takes float coordinates, so the round trip is checked to three places
            // only.
            var back = transform.applyReverse(new PerspectiveTransform.FloatCartesianPoint((float)mapped.X, (float)mapped.Y));
            Assert.Equal(3f, back.X, 3);
            Assert.Equal(4f, back.Y, 3);

            // A wrong coefficient count is refused and leaves the transform as it was.
            Assert.False(transform.SetPerspectiveTransform(new float[8]));
            // After the refused call the transform still maps (3, 4) to 16 / 1.03, so a failed set
            // changes nothing.
            Assert.Equal(mapped.X, transform.apply(new XYPoint(3, 4)).X, 6);
            // Nine zero coefficients are a valid count, and they leave the transform nil rather
            // than unity.
            Assert.True(transform.SetPerspectiveTransform(new float[9]));
            Assert.True(transform.isNil);
        }

        /// <summary>
        /// Both 180 and -180 stay as given, so the wrap leaves the closed range from -180 to 180
        /// alone. Outside it, whole turns are added or removed: -190 gains 360 to become 170, and
        /// -270 gains 360 to become 90.
        /// </summary>
        [Theory]
        [InlineData(450, 90)]
        [InlineData(-270, 90)]
        [InlineData(180, 180)]
        [InlineData(-180, -180)]
        [InlineData(-190, 170)]
        public void AngleWrapsIntoHalfTurns(double degrees, double expected)
        {
            var angle = new Angle { Degrees = degrees };

            Assert.Equal(expected, angle.Degrees);
        }
    }
}
