namespace VehicleDynamics.AGX
{
    using UnityEngine;

    /// <summary>
    /// Base of a machine's controller whose joints are AGX constraints. Unity's messages start it,
    /// run its commands every physics step and let its joints go when it is switched off.
    /// </summary>
    public abstract class MachineryAGXController : MonoBehaviour
    {
        /// <summary>
        /// Set by the machine's engine. Joints move only while it runs, at speeds scaled by RPMmod.
        /// </summary>
        public bool engineOn;
        public float RPMmod = 1f;

        /// <summary>
        /// In a test scene with the controller off, the subclass's inspector sliders drive the
        /// joints in place of the commands.
        /// </summary>
        [SerializeField] protected bool isTestScene;
        [SerializeField] protected bool controllerEnabled = true;
        /// <summary>
        /// Set by the subclass once every constraint reference is resolved.
        /// </summary>
        protected bool _init;

        /// <summary>
        /// Unity's start message.
        /// </summary>
        protected void Start()
        {
            Init();
        }

        public virtual void Init()
        {
            InitializeConstraintsReferences();
        }

        /// <summary>
        /// Unity's physics-step message: sets the commanded speeds, or with the controller off
        /// outside a test scene holds every joint.
        /// </summary>
        protected void FixedUpdate()
        {
            if (!_init)
            {
                return;
            }

            if (controllerEnabled)
            {
                SetConstraintsSpeed();
            }
            else if (!isTestScene)
            {
                LockConstraints();
            }
        }

        /// <summary>
        /// Unity's message when the component is switched off: lets every joint go.
        /// </summary>
        protected void OnDisable()
        {
            if (_init)
            {
                ControllerConstraintsReset();
            }
        }

        protected abstract void InitializeConstraintsReferences();
        protected abstract void LockConstraints();
        protected abstract void SetConstraintsSpeed();
        protected abstract void ControllerConstraintsReset();

        /// <summary>
        /// True for any non-zero command.
        /// </summary>
        protected bool HasValue(float value)
        {
            return value != 0f;
        }

        protected AGXUnity.TargetSpeedController GetTargetSpeedController(AGXUnity.Constraint constraint)
        {
            return constraint.GetController<AGXUnity.TargetSpeedController>();
        }

        protected AGXUnity.LockController GetLockController(AGXUnity.Constraint constraint)
        {
            return constraint.GetController<AGXUnity.LockController>();
        }

        protected agx.Hinge InitializeNativeHinge(AGXUnity.Constraint constraint)
        {
            return constraint.GetInitialized<AGXUnity.Constraint>().Native.asHinge();
        }

        protected agx.Prismatic InitializeNativePrismatic(AGXUnity.Constraint constraint)
        {
            return constraint.GetInitialized<AGXUnity.Constraint>().Native.asPrismatic();
        }

        /// <summary>
        /// The joint's current angle in degrees; AGX reports radians.
        /// </summary>
        protected float GetHingeDegrees(AGXUnity.Constraint constraint)
        {
            return constraint.GetCurrentAngle() * 180f / (float)System.Math.PI;
        }

        /// <summary>
        /// Puts the joint under speed control at value × mod × rpmMod.
        /// </summary>
        protected void SetHingeSpeed(agx.Hinge native, AGXUnity.TargetSpeedController speedController, float value, float mod, float rpmMod)
        {
            SetMotorSpeed(native, speedController, value * mod * rpmMod);
        }

        protected void SetPrismaticSpeed(agx.Prismatic native, AGXUnity.TargetSpeedController speedController, float value, float mod, float rpmMod)
        {
            SetMotorSpeed(native, speedController, value * mod * rpmMod);
        }

        /// <summary>
        /// Holds the joint where it stands: speed control off, lock on at the current angle.
        /// </summary>
        protected void LockConstraint(AGXUnity.Constraint constraint, AGXUnity.TargetSpeedController speedController, AGXUnity.LockController lockController)
        {
            speedController.Enable = false;
            lockController.Position = constraint.GetCurrentAngle();
            lockController.Enable = true;
        }

        /// <summary>
        /// Lets an assigned joint go: speed and lock control both off. An empty slot is skipped.
        /// </summary>
        protected void ResetConstraint(AGXUnity.Constraint constraint, AGXUnity.TargetSpeedController speedController, AGXUnity.LockController lockController)
        {
            if (!constraint)
            {
                return;
            }

            speedController.Enable = false;
            lockController.Enable = false;
        }

        /// <summary>
        /// True when the joint lies strictly within its range; a joint with no range controller,
        /// or a disabled one, is always in range.
        /// </summary>
        protected bool IsConstraintInRange(AGXUnity.Constraint constraint, AGXUnity.RangeController rangeController)
        {
            if (rangeController == null || !rangeController.Enable)
            {
                return true;
            }

            float angle = constraint.GetCurrentAngle();
            return angle > rangeController.Range.Min && angle < rangeController.Range.Max;
        }

        private void SetMotorSpeed(agx.Constraint1DOF native, AGXUnity.TargetSpeedController speedController, float speed)
        {
            speedController.Enable = true;
            native.getMotor1D().setSpeed(speed);
        }
    }
}
