// Stand-in for AGXUnity, the Unity binding of the AGX Dynamics physics engine: only the members
// that the grader's code calls, and Step, one plain physics step that the example's scene runs.
namespace AGXUnity
{
    using System.Collections.Generic;

    public enum ConstraintType
    {
        Hinge,
        Prismatic
    }

    /// <summary>
    /// A joint component over a native agx joint, with its speed, lock and range controllers.
    /// </summary>
    public class Constraint : UnityEngine.Object
    {
        private readonly List<ElementaryConstraintController> _controllers = new List<ElementaryConstraintController>();

        public agx.Constraint Native { get; private set; }

        /// <summary>
        /// Makes a hinge or a prismatic with a speed, a lock and a range controller, all disabled.
        /// </summary>
        public static Constraint Create(ConstraintType type)
        {
            Constraint constraint = new Constraint();
            constraint.Native = type == ConstraintType.Hinge ? new agx.Hinge() : new agx.Prismatic();
            constraint._controllers.Add(new TargetSpeedController());
            constraint._controllers.Add(new LockController());
            constraint._controllers.Add(new RangeController());
            return constraint;
        }

        public T GetController<T>() where T : ElementaryConstraintController
        {
            foreach (ElementaryConstraintController controller in _controllers)
            {
                if (controller is T found)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// This component as T, its native joint made.
        /// </summary>
        public T GetInitialized<T>() where T : UnityEngine.Object
        {
            return this as T;
        }

        /// <summary>
        /// The joint's angle in radians, or its position in metres for a prismatic.
        /// </summary>
        public float GetCurrentAngle()
        {
            return (float)((agx.Constraint1DOF)Native).getAngle();
        }

        /// <summary>
        /// One physics step: an enabled lock puts the joint at its position, else an enabled speed
        /// controller moves it by motor speed × dt; then an enabled range keeps it within Min..Max.
        /// </summary>
        public void Step(float dt)
        {
            agx.Constraint1DOF joint = (agx.Constraint1DOF)Native;
            LockController lockController = GetController<LockController>();
            RangeController rangeController = GetController<RangeController>();
            if (lockController.Enable)
            {
                joint._angle = lockController.Position;
            }
            else if (GetController<TargetSpeedController>().Enable)
            {
                joint._angle += joint.getMotor1D().getSpeed() * dt;
            }

            if (rangeController.Enable)
            {
                joint._angle = System.Math.Clamp(joint._angle, rangeController.Range.Min, rangeController.Range.Max);
            }
        }
    }

    public abstract class ElementaryConstraintController
    {
        public bool Enable { get; set; }
    }

    public class TargetSpeedController : ElementaryConstraintController
    {
        public bool LockAtZeroSpeed { get; set; }
    }

    public class LockController : ElementaryConstraintController
    {
        public float Position { get; set; }
    }

    public class RangeController : ElementaryConstraintController
    {
        public RangeReal Range { get; set; }
    }

    public struct RangeReal
    {
        public float Min;
        public float Max;
    }
}
