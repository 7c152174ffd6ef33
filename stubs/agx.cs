// Stand-in for the AGX Dynamics physics engine's native joints: only the members that the
// grader's code calls. AGXUnity.Constraint.Step moves them.
namespace agx
{
    /// <summary>
    /// A native joint, seen as the hinge or prismatic that it is.
    /// </summary>
    public class Constraint
    {
        public Hinge asHinge()
        {
            return this as Hinge;
        }

        public Prismatic asPrismatic()
        {
            return this as Prismatic;
        }
    }

    /// <summary>
    /// A joint with one degree of freedom: an angle in radians, or a position in metres, and a
    /// motor that drives it.
    /// </summary>
    public class Constraint1DOF : Constraint
    {
        internal double _angle;
        private readonly TargetSpeedController _motor = new TargetSpeedController();

        public double getAngle()
        {
            return _angle;
        }

        public TargetSpeedController getMotor1D()
        {
            return _motor;
        }
    }

    public class Hinge : Constraint1DOF
    {
    }

    public class Prismatic : Constraint1DOF
    {
    }

    /// <summary>
    /// The motor of a joint: the speed, in radians or metres per second, that it drives at.
    /// </summary>
    public class TargetSpeedController
    {
        private double _speed;

        public void setSpeed(double speed)
        {
            _speed = speed;
        }

        public double getSpeed()
        {
            return _speed;
        }
    }
}
