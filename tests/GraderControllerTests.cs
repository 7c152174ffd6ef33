/*
 * Runs the grader through GraderScene frame by frame, then checks joint positions, the lock and
 * speed-controller flags, and the grader's readouts. Each test builds a fresh scene. Its
 * constructor fills every constraint slot with a joint ranged -1..1 and sends Start. The test then
 * sets commands, either directly on Grader or by name through Set, runs Frame, and reads the
 * joints back through the helpers below. A joint moves only in Frame's physics step, by motor
 * speed × Dt, so each expected position is a product of command, mod, RPMmod, frame count and Dt.
 */
namespace VehicleDynamics.AGX.Tests
{
    using System.Linq;
    using VehicleDynamics.AGX.Example;
    using Xunit;

    /// <summary>
    /// Runs the grader through the example's scene, frame by frame, as Unity would.
    /// </summary>
    public class GraderControllerTests
    {
        /// <summary>
        /// Each Frame steps every joint by this, so a joint driven at speed s for n frames moves s
        /// × n × Dt.
        /// </summary>
        private const float Dt = GraderScene.FixedDeltaTime;

        /// <summary>
        /// Radians for a hinge, metres for a prismatic. A slot left empty has no key in Joints, so
        /// asking for it throws.
        /// </summary>
        private static float Position(GraderScene scene, string slot)
        {
            return scene.Joints[slot].GetCurrentAngle();
        }

        /// <summary>
        /// Step lets an enabled lock win over speed control, so Locked and Driven together tell
        /// whether a joint is held, moving or free.
        /// </summary>
        private static bool Locked(GraderScene scene, string slot)
        {
            return scene.Joints[slot].GetController<AGXUnity.LockController>().Enable;
        }

        private static bool Driven(GraderScene scene, string slot)
        {
            return scene.Joints[slot].GetController<AGXUnity.TargetSpeedController>().Enable;
        }

        private static void Frames(GraderScene scene, int count)
        {
            for (int frame = 0; frame < count; frame++)
            {
                scene.Frame();
            }
        }

        [Fact]
        public void StartReleasesTheDrawbarAndSkipsAnEmptySlot()
        {
            // The named slot gets no joint, so the grader's field keeps its default and Joints has
            // no entry for it.
            GraderScene scene = new GraderScene("MoldboardSideShiftPrismatic");

            Assert.True(Driven(scene, "DrawbarShiftHinge"));
            Assert.False(Locked(scene, "DrawbarShiftHinge"));
            Assert.False(Driven(scene, "MoldboardTipPrismatic"));
            Assert.Equal(0f, scene.Grader.MoldboardSideShiftValue);
            // The reset on switching off skips the empty slot too.
            scene.Disable();
        }

        [Fact]
        public void EmptySlotsAreSkippedWhenCommandedLockedAndAutoCentred()
        {
            GraderScene scene = new GraderScene("MoldboardSideShiftPrismatic", "ArticulationHinge");
            scene.Grader.NormalizedMoldboardSideShiftSpeedCmd = 0.5f;
            scene.Grader.NormalizedArticulationAutoCenterCmd = true;
            scene.Grader.NormalizedRipperSpeedCmd = 0.5f;
            scene.Frame();
            Assert.True(Position(scene, "RipperPrismatic") > 0f);

            // With the controller off outside a test scene, FixedUpdate calls LockConstraints, and
            // the ripper must come out locked even with two slots empty.
            scene.Set("controllerEnabled", "false");
            scene.Frame();
            Assert.True(Locked(scene, "RipperPrismatic"));
            // With isTestScene on and the controller off, FixedUpdate does nothing, which leaves
            // the rest of the frame to the grader's Update.
            scene.Set("isTestScene", "true");
            scene.Set("autoCenterTest", "false");
            scene.Frame();
            Assert.False(scene.Grader.IsMoldboardSideShiftActive);
        }

        [Theory]
        [InlineData(0f, true)]
        [InlineData(0.5f, false)]
        public void TipMovesAtCommandTimesModAndRpmThenHoldsWithoutCommandOrEngine(float command, bool engineOn)
        {
            GraderScene scene = new GraderScene();
            scene.Grader.RPMmod = 0.5f;
            scene.Grader.NormalizedMoldboardTipSpeedCmd = 0.5f;
            Frames(scene, 10);
            // 0.5 command × 0.2 mod × 0.5 RPMmod gives 0.05 m/s, and 10 frames of 0.02 s move the
            // tip 0.01 m.
            Assert.Equal(0.5f * 0.2f * 0.5f * 10 * Dt, Position(scene, "MoldboardTipPrismatic"), 5);
            Assert.True(scene.Grader.IsMoldboardTipActive);

            // Both rows stop the tip. Row one zeroes the command with the engine on, and row two
            // keeps the command but turns the engine off. Either way the tip must stay put, be
            // locked and read inactive.
            scene.Grader.NormalizedMoldboardTipSpeedCmd = command;
            scene.Grader.engineOn = engineOn;
            float held = Position(scene, "MoldboardTipPrismatic");
            Frames(scene, 5);
            Assert.Equal(held, Position(scene, "MoldboardTipPrismatic"));
            Assert.True(Locked(scene, "MoldboardTipPrismatic"));
            Assert.False(scene.Grader.IsMoldboardTipActive);
        }

        [Theory]
        [InlineData("NormalizedMoldboardSideShiftSpeedCmd", "MoldboardSideShiftPrismatic")]
        [InlineData("NormalizedCircleRotationSpeedCmd", "CircleRotationHinge")]
        [InlineData("NormalizedRipperSpeedCmd", "RipperPrismatic")]
        public void ReversalIsHeldForOneFrameAndEngineOffLocks(string command, string slot)
        {
            GraderScene scene = new GraderScene();
            // Set parses the value with the invariant culture, so the decimal point is always a
            // dot.
            scene.Set(command, "0.4");
            scene.Frame();
            float before = Position(scene, slot);
            Assert.True(before > 0f);

            // Reversing the sign holds the joint locked in place for one frame, and only the next
            // frame moves it back.
            scene.Set(command, "-0.4");
            scene.Frame();
            Assert.Equal(before, Position(scene, slot));
            Assert.True(Locked(scene, slot));
            scene.Frame();
            Assert.True(Position(scene, slot) < before);

            // With the engine off, the joint must lock even though a command is still set.
            scene.Grader.engineOn = false;
            scene.Frame();
            Assert.True(Locked(scene, slot));
        }

        [Theory]
        [InlineData("NormalizedSteer", "LeftWheelSteerHinge", "RightWheelSteerHinge")]
        [InlineData("NormalizedFrontWheelsLeanCmd", "LeftWheelLeanHinge", "RightWheelLeanHinge")]
        [InlineData("NormalizedLeftLiftCylinderCmd", "LeftLiftCylinderPrismatic")]
        [InlineData("NormalizedRightLiftCylinderCmd", "RightLiftCylinderPrismatic")]
        [InlineData("NormalizedDrawbarShiftCmd", "DrawbarShiftHinge")]
        public void CommandDrivesItsJointsAlone(string command, params string[] slots)
        {
            GraderScene scene = new GraderScene();
            scene.Set(command, "-0.5");
            Frames(scene, 4);

            // Joints outside slots must stay at 0. For example, steer at -0.5 for 4 frames gives
            // -0.5 × 0.5 × 4 × 0.02 = -0.02 on both steer hinges.
            foreach (string slot in scene.Joints.Keys)
            {
                // Each of these joints' mod is 0.5.
                float expected = slots.Contains(slot) ? -0.5f * 0.5f * 4 * Dt : 0f;
                Assert.Equal(expected, Position(scene, slot), 5);
            }
        }

        [Theory]
        [InlineData("NormalizedMoldboardSideShiftSpeedCmd", "MoldboardSideShiftPrismatic", "MoldboardSideShiftValue")]
        [InlineData("NormalizedLeftLiftCylinderCmd", "LeftLiftCylinderPrismatic", "LeftLiftCylinderValue")]
        [InlineData("NormalizedRightLiftCylinderCmd", "RightLiftCylinderPrismatic", "RightLiftCylinderValue")]
        public void PositionReadoutFollowsItsJoint(string command, string slot, string readout)
        {
            GraderScene scene = new GraderScene();
            scene.Set(command, "0.5");
            Frames(scene, 3);
            float position = Position(scene, slot);
            Assert.True(position > 0f);
            // Equal here compares the boxed readout with the boxed position, so the two floats
            // must match exactly.
            Assert.Equal(position, typeof(IGraderAGX).GetProperty(readout).GetValue(scene.Grader));
        }

        [Fact]
        public void ArticulationSetsDirectionAndAutoCenterPullsItBackToZero()
        {
            GraderScene scene = new GraderScene();
            // A positive command is expected to give direction 2, which fits a readout whose sign
            // is reversed from the joint's.
            scene.Grader.NormalizedArticulationCmd = 1f;
            Frames(scene, 5);
            Assert.Equal(2, scene.Grader.ArticulationDirection);
            scene.Grader.NormalizedArticulationCmd = -1f;
            Frames(scene, 10);
            Assert.Equal(1, scene.Grader.ArticulationDirection);

            scene.Grader.NormalizedArticulationCmd = 0f;
            scene.Grader.NormalizedArticulationAutoCenterCmd = true;
            // One frame of auto-centre must put the joint exactly at 0 with its speed control off.
            scene.Frame();
            Assert.Equal(0f, scene.Grader.ArticulationValue);
            Assert.Equal(0, scene.Grader.ArticulationDirection);
            Assert.False(Driven(scene, "ArticulationHinge"));
        }

        [Fact]
        public void ActiveOnlyWhileCommandedAndWithinRange()
        {
            GraderScene scene = new GraderScene();
            Assert.False(scene.Grader.IsMoldboardSideShiftActive);
            scene.Grader.NormalizedMoldboardSideShiftSpeedCmd = 1f;
            scene.Grader.NormalizedCircleRotationSpeedCmd = 1f;
            scene.Frame();
            Assert.True(scene.Grader.IsMoldboardSideShiftActive);

            // After 21 frames at full command, Step's clamp stops the side shift at its Max of 1.
            // IsConstraintInRange's strict comparison then counts that as out of range.
            Frames(scene, 20);
            Assert.Equal(1f, Position(scene, "MoldboardSideShiftPrismatic"));
            Assert.False(scene.Grader.IsMoldboardSideShiftActive);
            // The circle rotation's range controller is never read, so it counts as in range.
            Assert.Equal(1f, Position(scene, "CircleRotationHinge"));
            Assert.True(scene.Grader.IsCircleRotationActive);
        }

        [Fact]
        public void ControllerOffHoldsEveryJointAndSwitchingOffLetsThemGo()
        {
            GraderScene scene = new GraderScene();
            scene.Grader.NormalizedSteer = 1f;
            Frames(scene, 3);
            scene.Set("controllerEnabled", "false");
            float held = Position(scene, "LeftWheelSteerHinge");
            Frames(scene, 3);
            Assert.Equal(held, Position(scene, "LeftWheelSteerHinge"));
            string[] controlled = scene.Joints.Keys.Where(slot => slot != "_moldboardTipHinge").ToArray();
            Assert.All(controlled, slot => Assert.True(Locked(scene, slot)));

            // Disable sends OnDisable, whose reset turns off both lock and speed control. Later
            // frames no longer reach the grader.
            scene.Disable();
            Assert.All(controlled, slot => Assert.False(Locked(scene, slot) || Driven(scene, slot)));
        }

        [Fact]
        public void TestSceneSlidersDriveJointsZeroLocksAndAutoCenterTestCentres()
        {
            GraderScene scene = new GraderScene();
            // With the controller off inside a test scene, FixedUpdate neither drives nor locks,
            // so the slider fields set here move the joints.
            scene.Set("isTestScene", "true");
            scene.Set("controllerEnabled", "false");
            scene.Set("_moldboardSideShift", "0.5");
            scene.Set("_articulationAutoCenter", "1");
            Frames(scene, 2);
            // A 0.5 slider × 4 × 2 frames × 0.02 moves the side shift 0.08 m.
            Assert.Equal(0.5f * 4f * 2 * Dt, Position(scene, "MoldboardSideShiftPrismatic"), 5);
            Assert.True(Position(scene, "ArticulationHinge") > 0f);
            Assert.True(Locked(scene, "MoldboardTipPrismatic"));

            // A zero slider must hold the side shift where it stands, and autoCenterTest must
            // bring the articulation exactly to 0 within two frames.
            scene.Set("_moldboardSideShift", "0");
            scene.Set("_articulationAutoCenter", "0");
            scene.Set("autoCenterTest", "true");
            float held = Position(scene, "MoldboardSideShiftPrismatic");
            Frames(scene, 2);
            Assert.Equal(held, Position(scene, "MoldboardSideShiftPrismatic"));
            Assert.Equal(0f, Position(scene, "ArticulationHinge"));
        }
    }
}
