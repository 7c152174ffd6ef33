/*
 * Turns normalized commands, mostly in the range -1 to 1, into motion or holding on twelve AGX
 * constraints of a grader: the moldboard, circle, ripper, articulation, wheel steer and lean, lift
 * cylinders and drawbar. InitializeConstraintsReferences must run first. It caches the speed,
 * lock, native and range handles for every assigned constraint and sets _init, which Update
 * checks. On the command path, SetConstraintsSpeed reads the public Normalized*Cmd properties and,
 * for each axis, calls either a public Set method that releases the lock and drives a speed, or a
 * Lock method that holds the joint. In a test scene with the controller disabled, Update does the
 * same from inspector sliders. Active flags shared by the Set and Lock methods, combined with
 * range checks, feed the Is*Active properties, and the value properties read joint positions back.
 */
namespace VehicleDynamics.AGX
{
    using UnityEngine;
    using VehicleDynamics;

    /**
        Class that handles Grader Controller Constraints on Agx.
    */
    public class GraderController : MachineryAGXController, IGraderAGX, ISteer
    {

        /// <summary>
        /// Commands written from outside, one per axis, read by SetConstraintsSpeed each time it
        /// runs. Each value is passed to HasValue, and together with the slot check and engineOn
        /// this decides whether the axis moves at that speed or is locked.
        /// </summary>
        public float NormalizedMoldboardTipSpeedCmd { get; set; }
        public float NormalizedMoldboardSideShiftSpeedCmd { get; set; }
        public float NormalizedCircleRotationSpeedCmd { get; set; }
        public float NormalizedRipperSpeedCmd { get; set; }
        /// <summary>
        /// Speed command for the articulation hinge, applied through SetArticulationAutoCenter
        /// despite that method's name.
        /// </summary>
        public float NormalizedArticulationCmd { get; set; }
        public float NormalizedLeftWheelSteerCmd { get; set; }
        public float NormalizedRightWheelSteerCmd { get; set; }
        public float NormalizedFrontWheelsLeanCmd { get; set; }
        public float NormalizedLeftLiftCylinderCmd { get; set; }
        public float NormalizedRightLiftCylinderCmd { get; set; }
        public float NormalizedDrawbarShiftCmd { get; set; }
        /// <summary>
        /// A bool, not a speed: SetConstraintsSpeed passes it to EnableAutoCenter, which acts only
        /// when it differs from the value it last applied.
        /// </summary>
        public bool NormalizedArticulationAutoCenterCmd { get; set; }

        /// <summary>
        /// Used by Update in place of NormalizedArticulationAutoCenterCmd when the test scene
        /// drives the machine from the inspector.
        /// </summary>
        public bool autoCenterTest;
        /// <summary>
        /// Sliders read by Update only in a test scene with controllerEnabled false. Zero locks the
        /// axis, and any other value is passed to its Set method on every frame. _wheelSteer drives
        /// both steer hinges and _wheelLean drives both lean hinges.
        /// </summary>
        [SerializeField, Range(-1f, 1f)] private float _moldboardTip;
        [SerializeField, Range(-1f, 1f)] private float _moldboardSideShift;
        [SerializeField, Range(-1f, 1f)] private float _circleRotation;
        [SerializeField, Range(-1f, 1f)] private float _ripper;
        [SerializeField, Range(-1f, 1f)] private float _articulationAutoCenter;
        [SerializeField, Range(-1f, 1f)] protected float _drive;
        [SerializeField, Range(-1f, 1f)] protected float _wheelSteer;
        [SerializeField, Range(-1f, 1f)] protected float _wheelLean;
        [SerializeField, Range(-1f, 1f)] protected float _leftLiftCylinder;
        [SerializeField, Range(-1f, 1f)] protected float _rightLiftCylinder;
        [SerializeField, Range(-1f, 1f)] protected float _drawbarShift;
        /// <summary>
        /// Constraint slots assigned in the inspector, and any may be left empty. The init, lock,
        /// speed-decision and value-reading paths test the slot before use, so an empty one reads
        /// as 0 and is never moved.
        /// </summary>
        [SerializeField] private AGXUnity.Constraint MoldboardTipPrismatic;
        [SerializeField] private AGXUnity.Constraint MoldboardSideShiftPrismatic;
        [SerializeField] private AGXUnity.Constraint CircleRotationHinge;
        [SerializeField] private AGXUnity.Constraint RipperPrismatic;
        [SerializeField] private AGXUnity.Constraint ArticulationHinge;
        [SerializeField] private AGXUnity.Constraint LeftWheelSteerHinge;
        [SerializeField] private AGXUnity.Constraint RightWheelSteerHinge;
        [SerializeField] private AGXUnity.Constraint LeftWheelLeanHinge;
        [SerializeField] private AGXUnity.Constraint RightWheelLeanHinge;
        [SerializeField] private AGXUnity.Constraint LeftLiftCylinderPrismatic;
        [SerializeField] private AGXUnity.Constraint RightLiftCylinderPrismatic;
        [SerializeField] private AGXUnity.Constraint DrawbarShiftHinge;
        /// <summary>
        /// Read only by MoldboardTipValue. Motion of the tip goes through MoldboardTipPrismatic, so
        /// the reported tip angle stays 0 unless this slot is also assigned.
        /// </summary>
        [SerializeField] private AGXUnity.Constraint _moldboardTipHinge;

        /// <summary>
        /// Per-axis modifiers passed together with RPMmod to SetPrismaticSpeed or SetHingeSpeed.
        /// wheelSteerMod, wheelLeanMod and liftCylinderMod are each shared by a left and a right
        /// constraint, so both sides get the same scaling.
        /// </summary>
        [SerializeField] private float moldboardTipMod = 0.2f;
        [SerializeField] private float moldboardSideShiftMod = 4.0f;
        [SerializeField] private float circleRotationMod = 6.0f;
        [SerializeField] private float ripperMod = 0.8f;
        [SerializeField] private float articulationAutoCenterMod = 0.8f;
        [SerializeField] private float wheelSteerMod = 0.5f;
        [SerializeField] private float wheelLeanMod = 0.5f;
        [SerializeField] private float liftCylinderMod = 0.5f;
        [SerializeField] private float drawbarShiftMod = 0.5f;

        /// <summary>
        /// Cached by InitializeConstraintsReferences and handed to SetPrismaticSpeed or
        /// SetHingeSpeed, LockConstraint and ResetConstraint. Each stays null when its slot is
        /// empty.
        /// </summary>
        private AGXUnity.TargetSpeedController _moldboardTipSpeedController;
        private AGXUnity.TargetSpeedController _moldboardSideShiftSpeedController;
        private AGXUnity.TargetSpeedController _circleRotationSpeedController;
        private AGXUnity.TargetSpeedController _ripperSpeedController;
        private AGXUnity.TargetSpeedController _articulationSpeedController;
        private AGXUnity.TargetSpeedController _leftWheelSteerSpeedController;
        private AGXUnity.TargetSpeedController _rightWheelSteerSpeedController;
        private AGXUnity.TargetSpeedController _leftWheelLeanSpeedController;
        private AGXUnity.TargetSpeedController _rightWheelLeanSpeedController;
        private AGXUnity.TargetSpeedController _leftLiftCylinderSpeedController;
        private AGXUnity.TargetSpeedController _rightLiftCylinderSpeedController;
        private AGXUnity.TargetSpeedController _drawbarShiftSpeedController;

        /// <summary>
        /// Their Enable flag is the state every Lock method tests. A Set method turns it off, so
        /// the next Lock call runs LockConstraint again. They are left null for empty slots, and
        /// the public Set methods dereference them without a check, so a Set method may only be
        /// called when its constraint is assigned.
        /// </summary>
        private AGXUnity.LockController _moldboardTipLockController;
        private AGXUnity.LockController _moldboardSideShiftLockController;
        private AGXUnity.LockController _circleRotationLockController;
        private AGXUnity.LockController _ripperLockController;
        private AGXUnity.LockController _articulationLockController;
        private AGXUnity.LockController _leftWheelSteerLockController;
        private AGXUnity.LockController _rightWheelSteerLockController;
        private AGXUnity.LockController _leftWheelLeanLockController;
        private AGXUnity.LockController _rightWheelLeanLockController;
        private AGXUnity.LockController _leftLiftCylinderLockController;
        private AGXUnity.LockController _rightLiftCylinderLockController;
        private AGXUnity.LockController _drawbarShiftLockController;
        
        /// <summary>
        /// Native agx joints obtained through InitializeNativePrismatic or InitializeNativeHinge.
        /// The speed helpers receive these rather than the AGXUnity wrapper.
        /// </summary>
        private agx.Prismatic _moldboardTipNativePrismatic;
        private agx.Prismatic _moldboardSideShiftNativePrismatic;
        private agx.Hinge _circleRotationNativeHinge;
        private agx.Prismatic _ripperNativePrismatic;
        private agx.Hinge _articulationNativeHinge;
        private agx.Hinge _leftWheelSteerNativeHinge;
        private agx.Hinge _rightWheelSteerNativeHinge;
        private agx.Hinge _leftWheelLeanNativeHinge;
        private agx.Hinge _rightWheelLeanNativeHinge;
        private agx.Prismatic _leftLiftCylinderNativePrismatic;
        private agx.Prismatic _rightLiftCylinderNativePrismatic;
        private agx.Hinge _drawbarShiftNativeHinge;

        /// <summary>
        /// Handed to IsConstraintInRange by the Is*InRange helpers, paired with the matching
        /// constraint slot.
        /// </summary>
        private AGXUnity.RangeController _moldboardTipRangeController;
        private AGXUnity.RangeController _moldboardSideShiftRangeController;
        private AGXUnity.RangeController _circleRotationRangeController;
        private AGXUnity.RangeController _ripperRangeController;
        private AGXUnity.RangeController _articulationRangeController;
        private AGXUnity.RangeController _leftWheelSteerRangeController;
        private AGXUnity.RangeController _rightWheelSteerRangeController;
        private AGXUnity.RangeController _leftWheelLeanRangeController;
        private AGXUnity.RangeController _rightWheelLeanRangeController;
        private AGXUnity.RangeController _leftLiftCylinderRangeController;
        private AGXUnity.RangeController _rightLiftCylinderRangeController;
        private AGXUnity.RangeController _drawbarShiftRangeController;

        /// <summary>
        /// Each flag is set true by its Set method and set false only when a Lock method actually
        /// runs LockConstraint. The Is*Active properties combine it with a range check.
        /// </summary>
        private bool _moldboardTipActive;
        private bool _moldboardSideShiftActive;
        private bool _circleRotationActive;
        private bool _ripperActive;
        private bool _articulationActive;
        private bool _leftWheelSteerActive;
        private bool _rightWheelSteerActive;
        private bool _leftWheelLeanActive;
        private bool _rightWheelLeanActive;
        private bool _leftLiftCylinderActive;
        private bool _rightLiftCylinderActive;
        private bool _drawbarShiftActive;
        /// <summary>
        /// Previous command for the sign-gated axes. Each starts at 0, which Mathf.Sign treats as
        /// positive.
        /// </summary>
        private float lastMoldboardSideShiftValue;
        private float lastCircleRotationValue;
        private float lastRipperValue;
        private float lastArticulationValue;
        /// <summary>
        /// Last value applied by EnableAutoCenter. It starts false, so a first call with false
        /// changes nothing.
        /// </summary>
        private bool lastAutoCenterValue;

        /// <summary>
        /// Adds nothing to the base initialisation. The constraint handles are cached by
        /// InitializeConstraintsReferences, not here.
        /// </summary>
        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Tip angle in degrees from _moldboardTipHinge with the sign of GetHingeDegrees flipped,
        /// so a hinge reading of 12 reports -12. Returns 0 when that slot is empty.
        /// </summary>
        public float MoldboardTipValue
        {
            get
            {
                if (_moldboardTipHinge != null)
                {
                    return -GetHingeDegrees(_moldboardTipHinge);
                }

                return 0;
            }
        }

        /// <summary>
        /// Steering input that SetConstraintsSpeed feeds to both the left and the right steer
        /// hinge.
        /// </summary>
        public float NormalizedSteer { get; set; }
        public float Effectiveness { get; set; }
        /// <summary>
        /// Constant 0. Unlike SteerValue, it does not read the steer hinges.
        /// </summary>
        public float CurrentSteer => 0f;

        /// <summary>
        /// True only while the tip has been set moving and not locked since, and
        /// IsConstraintInRange also accepts its position.
        /// </summary>
        public bool IsMoldboardTipActive
        {
            get
            {
                return _moldboardTipActive && IsMoldboardTipInRange();
            }
        }

        /// <summary>
        /// Position from GetCurrentAngle on the prismatic, returned without the sign flip that the
        /// hinge readings get. Returns 0 when unassigned.
        /// </summary>
        public float MoldboardSideShiftValue
        {
            get
            {
                if (MoldboardSideShiftPrismatic != null)
                {
                    return MoldboardSideShiftPrismatic.GetCurrentAngle();
                }

                return 0;
            }
        }

        /// <summary>
        /// Same pairing as the tip: moving since the last lock and in range.
        /// </summary>
        public bool IsMoldboardSideShiftActive
        {
            get
            {
                return _moldboardSideShiftActive && IsMoldboardSideShiftInRange();
            }
        }

        /// <summary>
        /// Circle angle with the sign flipped, so a hinge reading of 10 reports -10.
        /// </summary>
        public float CircleRotationValue
        {
            get
            {
                if (CircleRotationHinge != null)
                {
                    return -GetHingeDegrees(CircleRotationHinge);
                }

                return 0;
            }
        }

        public bool IsCircleRotationActive
        {
            get
            {
                return _circleRotationActive && IsCircleRotationInRange();
            }
        }

        /// <summary>
        /// Ripper activity follows the same pattern as the tip. No matching position property is
        /// exposed.
        /// </summary>
        public bool IsRipperActive
        {
            get
            {
                return _ripperActive && IsRipperInRange();
            }
        }

        /// <summary>
        /// Articulation angle with the sign flipped. ArticulationDirection derives its code from
        /// this value.
        /// </summary>
        public float ArticulationValue
        {
            get
            {
                if (ArticulationHinge != null)
                {
                    return -GetHingeDegrees(ArticulationHinge);
                }

                return 0;
            }
        }

        /// <summary>
        /// Despite the auto-center name, this reports the articulation speed-drive flag with its
        /// range check. EnableAutoCenter never changes _articulationActive.
        /// </summary>
        public bool IsArticulationAutoCenterActive
        {
            get
            {
                return _articulationActive && IsArticulationAutoCenterInRange();
            }
        }

        /// <summary>
        /// Reads only the left steer hinge. The right hinge gets the same command but is not read.
        /// </summary>
        public float SteerValue
        {
            get
            {
                if (LeftWheelSteerHinge != null)
                {
                    return -GetHingeDegrees(LeftWheelSteerHinge);
                }

                return 0;
            }
        }

        /// <summary>
        /// Reads only the left lean hinge, and the right one is not read.
        /// </summary>
        public float LeanValue
        {
            get
            {
                if (LeftWheelLeanHinge != null)
                {
                    return -GetHingeDegrees(LeftWheelLeanHinge);
                }

                return 0;
            }
        }

        /// <summary>
        /// Lift cylinder positions come from GetCurrentAngle on each prismatic, not negated. Left
        /// and right are read separately because each has its own command.
        /// </summary>
        public float LeftLiftCylinderValue
        {
            get
            {
                if (LeftLiftCylinderPrismatic != null)
                {
                    return LeftLiftCylinderPrismatic.GetCurrentAngle();
                }

                return 0;
            }
        }

        public float RightLiftCylinderValue
        {
            get
            {
                if (RightLiftCylinderPrismatic != null)
                {
                    return RightLiftCylinderPrismatic.GetCurrentAngle();
                }

                return 0;
            }
        }

        /// <summary>
        /// Drawbar angle with the sign flipped, and 0 when the slot is empty.
        /// </summary>
        public float DrawbarShiftValue
        {
            get
            {
                if (DrawbarShiftHinge != null)
                {
                    return -GetHingeDegrees(DrawbarShiftHinge);
                }

                return 0;
            }
        }

        public bool InputsBlocked { get; set; }

        /// <summary>
        /// Maps the articulation sign to a code: 1 for positive, 2 for negative, and 0 only when
        /// exactly zero. A hinge reading of 4 degrees gives ArticulationValue -4 and returns 2.
        /// ArticulationValue is evaluated again for the second comparison, so the hinge is read
        /// twice.
        /// </summary>
        public int ArticulationDirection
        {
            get
            {
                if (ArticulationValue > 0)
                {
                    return 1;
                }
                else if (ArticulationValue < 0)
                {
                    return 2;
                }
                else
                {
                    return 0;
                }
            }
        }
   
        /// <summary>
        /// Test-scene driver that runs only once _init is set and only while controllerEnabled is
        /// false. For each axis, a nonzero slider calls the Set method on every frame, and zero
        /// calls the Lock method, which does real work only on the first frame after motion.
        /// </summary>
        protected void Update()
        {
            if (!isTestScene) return;
            if (!_init) return;

            if (!controllerEnabled)
            {
                // The implicit Unity bool tests that the slot is assigned. For an empty slot the
                // else branch still calls the Lock method, which returns at once.
                if (MoldboardTipPrismatic && _moldboardTip != 0)
                {
                    SetMoldboardTip(_moldboardTip);
                }
                else
                {
                    LockMoldboardTip();
                }
                if (MoldboardSideShiftPrismatic && _moldboardSideShift != 0)
                {
                    SetMoldboardSideShift(_moldboardSideShift);
                }
                else
                {
                    LockMoldboardSideShift();
                }
                if (CircleRotationHinge && _circleRotation != 0)
                {
                    SetCircleRotation(_circleRotation);
                }
                else
                {
                    LockCircleRotation();
                }
                if (RipperPrismatic && _ripper != 0)
                {
                    SetRipper(_ripper);
                }
                else
                {
                    LockRipper();
                }
                // While auto-center holds the articulation lock, a zero slider leads to
                // LockArticulationAutoCenter, which returns early. This leaves the position-0 lock
                // in place.
                if (ArticulationHinge && _articulationAutoCenter != 0)
                {
                    SetArticulationAutoCenter(_articulationAutoCenter);
                }
                else
                {
                    LockArticulationAutoCenter();
                }
                // Both steer hinges are set or locked separately from the same slider value, and
                // the lean pair below works the same way.
                if (LeftWheelSteerHinge && _wheelSteer != 0)
                {
                    SetLeftWheelSteer(_wheelSteer);
                }
                else
                {
                    LockLeftWheelSteer();
                }
                if (RightWheelSteerHinge && _wheelSteer != 0)
                {
                    SetRightWheelSteer(_wheelSteer);
                }
                else
                {
                    LockRightWheelSteer();
                }
                if (LeftWheelLeanHinge && _wheelLean != 0)
                {
                    SetLeftWheelLean(_wheelLean);
                }
                else
                {
                    LockLeftWheelLean();
                }
                if (RightWheelLeanHinge && _wheelLean != 0)
                {
                    SetRightWheelLean(_wheelLean);
                }
                else
                {
                    LockRightWheelLean();
                }
                if (LeftLiftCylinderPrismatic && _leftLiftCylinder != 0)
                {
                    SetLeftLiftCylinder(_leftLiftCylinder);
                }
                else
                {
                    LockLeftLiftCylinder();
                }
                if (RightLiftCylinderPrismatic && _rightLiftCylinder != 0)
                {
                    SetRightLiftCylinder(_rightLiftCylinder);
                }
                else
                {
                    LockRightLiftCylinder();
                }
                if (DrawbarShiftHinge && _drawbarShift != 0)
                {
                    SetDrawbarShift(_drawbarShift);
                }
                else
                {
                    LockDrawbarShift();
                }
                // Runs after the axis loop, so on a frame where autoCenterTest changes, its
                // controller settings replace whatever the articulation branch just set.
                EnableAutoCenter(autoCenterTest);
            }
        }

        /// <summary>
        /// Turns the lock controller off before handing the command, moldboardTipMod and RPMmod to
        /// SetPrismaticSpeed, so the lock does not hold the joint while it moves. It then marks the
        /// axis active. On the command path this runs and logs on every call while the command
        /// stays valid.
        /// </summary>
        public void SetMoldboardTip(float value)
        {
            print($"MOTO_DEBUG SetMoldboardTip {value}");
            _moldboardTipLockController.Enable = false;
            SetPrismaticSpeed(_moldboardTipNativePrismatic, _moldboardTipSpeedController, value, moldboardTipMod, RPMmod);
            _moldboardTipActive = true;
        }

        /// <summary>
        /// Same sequence for the side shift prismatic, scaled by moldboardSideShiftMod.
        /// </summary>
        public void SetMoldboardSideShift(float value)
        {
            print($"MOTO_DEBUG SetMoldboardSideShift {value}");
            _moldboardSideShiftLockController.Enable = false;
            SetPrismaticSpeed(_moldboardSideShiftNativePrismatic, _moldboardSideShiftSpeedController, value, moldboardSideShiftMod, RPMmod);
            _moldboardSideShiftActive = true;
        }

        /// <summary>
        /// The circle is a hinge, so the command goes to SetHingeSpeed with circleRotationMod.
        /// </summary>
        public void SetCircleRotation(float value)
        {
            print($"MOTO_DEBUG SetCircleRotation {value}");
            _circleRotationLockController.Enable = false;
            SetHingeSpeed(_circleRotationNativeHinge, _circleRotationSpeedController, value, circleRotationMod, RPMmod);
            _circleRotationActive = true;
        }

        /// <summary>
        /// Ripper prismatic, scaled by ripperMod.
        /// </summary>
        public void SetRipper(float value)
        {
            print($"MOTO_DEBUG SetRipper {value}");
            _ripperLockController.Enable = false;
            SetPrismaticSpeed(_ripperNativePrismatic, _ripperSpeedController, value, ripperMod, RPMmod);
            _ripperActive = true;
        }

        /// <summary>
        /// Drives the articulation hinge at a speed and does no centering itself. Clearing the lock
        /// here also drops a position-0 lock set by EnableAutoCenter(true). Because
        /// lastAutoCenterValue stays true, a further EnableAutoCenter(true) will not restore that
        /// lock until a false has been applied in between.
        /// </summary>
        public void SetArticulationAutoCenter(float value)
        {
            print($"MOTO_DEBUG SetArticulationAutoCenter {value}");
            _articulationLockController.Enable = false;
            SetHingeSpeed(_articulationNativeHinge, _articulationSpeedController, value, articulationAutoCenterMod, RPMmod);
            _articulationActive = true;
        }

        /// <summary>
        /// Left and right steer share wheelSteerMod and are driven by separate calls with the same
        /// NormalizedSteer value.
        /// </summary>
        public void SetLeftWheelSteer(float value)
        {
            print($"MOTO_DEBUG SetLeftWheelSteer {value}");
            _leftWheelSteerLockController.Enable = false;
            SetHingeSpeed(_leftWheelSteerNativeHinge, _leftWheelSteerSpeedController, value, wheelSteerMod, RPMmod);
            _leftWheelSteerActive = true;
        }

        public void SetRightWheelSteer(float value)
        {
            print($"MOTO_DEBUG SetRightWheelSteer {value}");
            _rightWheelSteerLockController.Enable = false;
            SetHingeSpeed(_rightWheelSteerNativeHinge, _rightWheelSteerSpeedController, value, wheelSteerMod, RPMmod);
            _rightWheelSteerActive = true;
        }

        /// <summary>
        /// Lean hinges follow the steer pattern with wheelLeanMod, both taking
        /// NormalizedFrontWheelsLeanCmd.
        /// </summary>
        public void SetLeftWheelLean(float value)
        {
            print($"MOTO_DEBUG SetLeftWheelLean {value}");
            _leftWheelLeanLockController.Enable = false;
            SetHingeSpeed(_leftWheelLeanNativeHinge, _leftWheelLeanSpeedController, value, wheelLeanMod, RPMmod);
            _leftWheelLeanActive = true;
        }

        public void SetRightWheelLean(float value)
        {
            print($"MOTO_DEBUG SetRightWheelLean {value}");
            _rightWheelLeanLockController.Enable = false;
            SetHingeSpeed(_rightWheelLeanNativeHinge, _rightWheelLeanSpeedController, value, wheelLeanMod, RPMmod);
            _rightWheelLeanActive = true;
        }

        /// <summary>
        /// Each lift cylinder has its own command, but both use liftCylinderMod.
        /// </summary>
        public void SetLeftLiftCylinder(float value)
        {
            print($"MOTO_DEBUG SetLeftLiftCylinder {value}");
            _leftLiftCylinderLockController.Enable = false;
            SetPrismaticSpeed(_leftLiftCylinderNativePrismatic, _leftLiftCylinderSpeedController, value, liftCylinderMod, RPMmod);
            _leftLiftCylinderActive = true;
        }

        public void SetRightLiftCylinder(float value)
        {
            print($"MOTO_DEBUG SetRightLiftCylinder {value}");
            _rightLiftCylinderLockController.Enable = false;
            SetPrismaticSpeed(_rightLiftCylinderNativePrismatic, _rightLiftCylinderSpeedController, value, liftCylinderMod, RPMmod);
            _rightLiftCylinderActive = true;
        }

        /// <summary>
        /// Drawbar shift is a hinge driven through SetHingeSpeed with drawbarShiftMod.
        /// </summary>
        public void SetDrawbarShift(float value)
        {
            print($"MOTO_DEBUG SetDrawbarShift {value}");
            _drawbarShiftLockController.Enable = false;
            SetHingeSpeed(_drawbarShiftNativeHinge, _drawbarShiftSpeedController, value, drawbarShiftMod, RPMmod);
            _drawbarShiftActive = true;
        }

        /// <summary>
        /// For every assigned slot, caches the speed, lock and native handles, plus a range
        /// controller for some axes. Empty slots are skipped and their fields stay null. _init is
        /// set at the end whatever number of slots were filled.
        /// </summary>
        protected override void InitializeConstraintsReferences()
        {
            if (MoldboardTipPrismatic)
            {
                _moldboardTipSpeedController = GetTargetSpeedController(MoldboardTipPrismatic);
                _moldboardTipLockController = GetLockController(MoldboardTipPrismatic);
                _moldboardTipNativePrismatic = InitializeNativePrismatic(MoldboardTipPrismatic);
                _moldboardTipRangeController = MoldboardTipPrismatic.GetController<AGXUnity.RangeController>();
            }

            if (MoldboardSideShiftPrismatic)
            {
                _moldboardSideShiftSpeedController = GetTargetSpeedController(MoldboardSideShiftPrismatic);
                _moldboardSideShiftLockController = GetLockController(MoldboardSideShiftPrismatic);
                _moldboardSideShiftNativePrismatic = InitializeNativePrismatic(MoldboardSideShiftPrismatic);
                _moldboardSideShiftRangeController = MoldboardSideShiftPrismatic.GetController<AGXUnity.RangeController>();
            }

            if (CircleRotationHinge)
            {
                _circleRotationSpeedController = GetTargetSpeedController(CircleRotationHinge);
                _circleRotationLockController = GetLockController(CircleRotationHinge);
                _circleRotationNativeHinge = InitializeNativeHinge(CircleRotationHinge);
            }

            if (RipperPrismatic)
            {
                _ripperSpeedController = GetTargetSpeedController(RipperPrismatic);
                _ripperLockController = GetLockController(RipperPrismatic);
                _ripperNativePrismatic = InitializeNativePrismatic(RipperPrismatic);
                _ripperRangeController = RipperPrismatic.GetController<AGXUnity.RangeController>();
            }

            if (ArticulationHinge)
            {
                _articulationSpeedController = GetTargetSpeedController(ArticulationHinge);
                _articulationLockController = GetLockController(ArticulationHinge);
                _articulationNativeHinge = InitializeNativeHinge(ArticulationHinge);
                _articulationRangeController = ArticulationHinge.GetController<AGXUnity.RangeController>();
            }

            if (LeftWheelSteerHinge)
            {
                _leftWheelSteerSpeedController = GetTargetSpeedController(LeftWheelSteerHinge);
                _leftWheelSteerLockController = GetLockController(LeftWheelSteerHinge);
                _leftWheelSteerNativeHinge = InitializeNativeHinge(LeftWheelSteerHinge);
            }

            if (RightWheelSteerHinge)
            {
                _rightWheelSteerSpeedController = GetTargetSpeedController(RightWheelSteerHinge);
                _rightWheelSteerLockController = GetLockController(RightWheelSteerHinge);
                _rightWheelSteerNativeHinge = InitializeNativeHinge(RightWheelSteerHinge);
            }

            if (LeftWheelLeanHinge)
            {
                _leftWheelLeanSpeedController = GetTargetSpeedController(LeftWheelLeanHinge);
                _leftWheelLeanLockController = GetLockController(LeftWheelLeanHinge);
                _leftWheelLeanNativeHinge = InitializeNativeHinge(LeftWheelLeanHinge);
            }

            if (RightWheelLeanHinge)
            {
                _rightWheelLeanSpeedController = GetTargetSpeedController(RightWheelLeanHinge);
                _rightWheelLeanLockController = GetLockController(RightWheelLeanHinge);
                _rightWheelLeanNativeHinge = InitializeNativeHinge(RightWheelLeanHinge);
            }

            if (LeftLiftCylinderPrismatic)
            {
                _leftLiftCylinderSpeedController = GetTargetSpeedController(LeftLiftCylinderPrismatic);
                _leftLiftCylinderLockController = GetLockController(LeftLiftCylinderPrismatic);
                _leftLiftCylinderNativePrismatic = InitializeNativePrismatic(LeftLiftCylinderPrismatic);
                _leftLiftCylinderRangeController = LeftLiftCylinderPrismatic.GetController<AGXUnity.RangeController>();
            }

            if (RightLiftCylinderPrismatic)
            {
                _rightLiftCylinderSpeedController = GetTargetSpeedController(RightLiftCylinderPrismatic);
                _rightLiftCylinderLockController = GetLockController(RightLiftCylinderPrismatic);
                _rightLiftCylinderNativePrismatic = InitializeNativePrismatic(RightLiftCylinderPrismatic);
                _rightLiftCylinderRangeController = RightLiftCylinderPrismatic.GetController<AGXUnity.RangeController>();
            }

            if (DrawbarShiftHinge)
            {
                _drawbarShiftSpeedController = GetTargetSpeedController(DrawbarShiftHinge);
                // The drawbar shift is the only axis whose speed and lock controllers are switched
                // explicitly at init. Its lock starts off, so the first LockDrawbarShift call runs
                // LockConstraint.
                _drawbarShiftSpeedController.Enable = true;
                _drawbarShiftLockController = GetLockController(DrawbarShiftHinge);
                _drawbarShiftLockController.Enable = false;
                _drawbarShiftNativeHinge = InitializeNativeHinge(DrawbarShiftHinge);
                _drawbarShiftRangeController = DrawbarShiftHinge.GetController<AGXUnity.RangeController>();
            }
            // Set last, after every handle is cached, because Update returns early until it is
            // true.
            _init = true;
        }

        /// <summary>
        /// Locks all twelve axes. Each call is skipped for an empty slot or one whose lock is
        /// already on, so repeating this does nothing more.
        /// </summary>
        protected override void LockConstraints()
        {
            LockMoldboardTip();
            LockMoldboardSideShift();
            LockCircleRotation();
            LockRipper();
            LockArticulationAutoCenter();
            LockLeftWheelSteer();
            LockRightWheelSteer();
            LockLeftWheelLean();
            LockRightWheelLean();
            LockLeftLiftCylinder();
            LockRightLiftCylinder();
            LockDrawbarShift();
        }

        /// <summary>
        /// Command path: each axis decides between moving and locking from its own command.
        /// EnableAutoCenter runs last, so on a frame where the auto-center command changes, its
        /// settings replace what SetArticulationAutoCenter just applied to the articulation
        /// controllers.
        /// </summary>
        protected override void SetConstraintsSpeed()
        {
            SetMoldboardTipSpeed();
            SetMoldboardSideShiftSpeed();
            SetCircleRotationSpeed();
            SetRipperSpeed();
            // These calls use the parameterless overloads, which decide between moving and
            // locking. The float overloads do the moving.
            SetArticulationAutoCenter();
            SetLeftWheelSteer();
            SetRightWheelSteer();
            SetLeftWheelLean();
            SetRightWheelLean();
            SetLeftLiftCylinder();
            SetRightLiftCylinder();
            SetDrawbarShift();
            EnableAutoCenter(NormalizedArticulationAutoCenterCmd);
        }

        /// <summary>
        /// Passes each constraint with its cached speed and lock controllers to ResetConstraint.
        /// The active flags, last-command fields and lastAutoCenterValue are left unchanged.
        /// </summary>
        protected override void ControllerConstraintsReset()
        {
            ResetConstraint(MoldboardTipPrismatic, _moldboardTipSpeedController, _moldboardTipLockController);
            ResetConstraint(MoldboardSideShiftPrismatic, _moldboardSideShiftSpeedController, _moldboardSideShiftLockController);
            ResetConstraint(CircleRotationHinge, _circleRotationSpeedController, _circleRotationLockController);
            ResetConstraint(RipperPrismatic, _ripperSpeedController, _ripperLockController);
            ResetConstraint(ArticulationHinge, _articulationSpeedController, _articulationLockController);
            ResetConstraint(LeftWheelSteerHinge, _leftWheelSteerSpeedController, _leftWheelSteerLockController);
            ResetConstraint(RightWheelSteerHinge, _rightWheelSteerSpeedController, _rightWheelSteerLockController);
            ResetConstraint(LeftWheelLeanHinge, _leftWheelLeanSpeedController, _leftWheelLeanLockController);
            ResetConstraint(RightWheelLeanHinge, _rightWheelLeanSpeedController, _rightWheelLeanLockController);
            ResetConstraint(LeftLiftCylinderPrismatic, _leftLiftCylinderSpeedController, _leftLiftCylinderLockController);
            ResetConstraint(RightLiftCylinderPrismatic, _rightLiftCylinderSpeedController, _rightLiftCylinderLockController);
            ResetConstraint(DrawbarShiftHinge, _drawbarShiftSpeedController, _drawbarShiftLockController);
        }

        private void LockMoldboardTip()
        {
            // Returns early when the slot is empty or already locked, so LockConstraint runs once
            // per transition rather than every idle frame, and the active flag is cleared only then.
            if (!MoldboardTipPrismatic || _moldboardTipLockController.Enable)
                return;
            LockConstraint(MoldboardTipPrismatic, _moldboardTipSpeedController, _moldboardTipLockController);
            _moldboardTipActive = false;
        }

        /// <summary>
        /// Same early return as the tip: nothing happens for an empty slot or an already locked
        /// side shift.
        /// </summary>
        private void LockMoldboardSideShift()
        {
            if (!MoldboardSideShiftPrismatic || _moldboardSideShiftLockController.Enable)
                return;
            LockConstraint(MoldboardSideShiftPrismatic, _moldboardSideShiftSpeedController, _moldboardSideShiftLockController);
            _moldboardSideShiftActive = false;
        }

        private void LockCircleRotation()
        {
            if (!CircleRotationHinge || _circleRotationLockController.Enable)
                return;
            LockConstraint(CircleRotationHinge, _circleRotationSpeedController, _circleRotationLockController);
            _circleRotationActive = false;
        }

        private void LockRipper()
        {
            if (!RipperPrismatic || _ripperLockController.Enable)
                return;
            LockConstraint(RipperPrismatic, _ripperSpeedController, _ripperLockController);
            _ripperActive = false;
        }

        /// <summary>
        /// After EnableAutoCenter(true) the lock is already on, so this returns early and leaves
        /// both the zero-position lock and _articulationActive unchanged.
        /// </summary>
        private void LockArticulationAutoCenter()
        {
            if (!ArticulationHinge || _articulationLockController.Enable)
                return;
            LockConstraint(ArticulationHinge, _articulationSpeedController, _articulationLockController);
            _articulationActive = false;
        }

        private void LockLeftWheelSteer()
        {
            if (!LeftWheelSteerHinge || _leftWheelSteerLockController.Enable)
                return;
            LockConstraint(LeftWheelSteerHinge, _leftWheelSteerSpeedController, _leftWheelSteerLockController);
            _leftWheelSteerActive = false;
        }

        private void LockRightWheelSteer()
        {
            if (!RightWheelSteerHinge || _rightWheelSteerLockController.Enable)
                return;
            LockConstraint(RightWheelSteerHinge, _rightWheelSteerSpeedController, _rightWheelSteerLockController);
            _rightWheelSteerActive = false;
        }

        private void LockLeftWheelLean()
        {
            if (!LeftWheelLeanHinge || _leftWheelLeanLockController.Enable)
                return;
            LockConstraint(LeftWheelLeanHinge, _leftWheelLeanSpeedController, _leftWheelLeanLockController);
            _leftWheelLeanActive = false;
        }

        private void LockRightWheelLean()
        {
            if (!RightWheelLeanHinge || _rightWheelLeanLockController.Enable)
                return;
            LockConstraint(RightWheelLeanHinge, _rightWheelLeanSpeedController, _rightWheelLeanLockController);
            _rightWheelLeanActive = false;
        }

        private void LockLeftLiftCylinder()
        {
            if (!LeftLiftCylinderPrismatic || _leftLiftCylinderLockController.Enable)
                return;
            LockConstraint(LeftLiftCylinderPrismatic, _leftLiftCylinderSpeedController, _leftLiftCylinderLockController);
            _leftLiftCylinderActive = false;
        }

        private void LockRightLiftCylinder()
        {
            if (!RightLiftCylinderPrismatic || _rightLiftCylinderLockController.Enable)
                return;
            LockConstraint(RightLiftCylinderPrismatic, _rightLiftCylinderSpeedController, _rightLiftCylinderLockController);
            _rightLiftCylinderActive = false;
        }

        private void LockDrawbarShift()
        {
            if (!DrawbarShiftHinge || _drawbarShiftLockController.Enable)
                return;
            LockConstraint(DrawbarShiftHinge, _drawbarShiftSpeedController, _drawbarShiftLockController);
            _drawbarShiftActive = false;
        }

        /// <summary>
        /// The tip moves only when its slot is assigned, HasValue accepts the command and engineOn
        /// is set. If any of these fails the tip is locked, so with the engine off every axis
        /// handled this way is held.
        /// </summary>
        private void SetMoldboardTipSpeed()
        {
            if (MoldboardTipPrismatic && HasValue(NormalizedMoldboardTipSpeedCmd) && engineOn)
            {
                SetMoldboardTip(NormalizedMoldboardTipSpeedCmd);
            }
            else
            {
                LockMoldboardTip();
            }
        }

        /// <summary>
        /// Side shift adds a sign gate: the command must have the same Mathf.Sign as the previous
        /// call's command, or the axis is locked for this call.
        /// </summary>
        private void SetMoldboardSideShiftSpeed()
        {
            // Unity's Mathf.Sign returns 1 for zero, so a previous command of 0 counts as
            // positive.
            float sign = Mathf.Sign(lastMoldboardSideShiftValue);
            if (MoldboardSideShiftPrismatic && HasValue(NormalizedMoldboardSideShiftSpeedCmd) && engineOn && sign == Mathf.Sign(NormalizedMoldboardSideShiftSpeedCmd))
            {
                SetMoldboardSideShift(NormalizedMoldboardSideShiftSpeedCmd);
            }
            else
            {
                LockMoldboardSideShift();
            }

            // Stored after the decision whether or not the axis moved, so a reversal holds for one
            // call only. With a previous command of 0.6 and a new one of -0.6, the signs are 1 and
            // -1 and the axis locks. The next call with -0.6 matches and moves.
            lastMoldboardSideShiftValue = NormalizedMoldboardSideShiftSpeedCmd;
        }

        /// <summary>
        /// Same one-call hold on reversal as the side shift. Starting from 0, a first negative
        /// command is locked once, while a first positive one moves at once.
        /// </summary>
        private void SetCircleRotationSpeed()
        {
            float sign = Mathf.Sign(lastCircleRotationValue);
            if (CircleRotationHinge && HasValue(NormalizedCircleRotationSpeedCmd) && engineOn && sign == Mathf.Sign(NormalizedCircleRotationSpeedCmd))
            {
                SetCircleRotation(NormalizedCircleRotationSpeedCmd);
            }
            else
            {
                LockCircleRotation();
            }

            lastCircleRotationValue = NormalizedCircleRotationSpeedCmd;
        }

        /// <summary>
        /// Ripper uses the same sign gate and one-call hold on reversal.
        /// </summary>
        private void SetRipperSpeed()
        {
            float sign = Mathf.Sign(lastRipperValue);
            if (RipperPrismatic && HasValue(NormalizedRipperSpeedCmd) && engineOn && sign == Mathf.Sign(NormalizedRipperSpeedCmd))
            {
                SetRipper(NormalizedRipperSpeedCmd);
            }
            else
            {
                LockRipper();
            }

            lastRipperValue = NormalizedRipperSpeedCmd;
        }

        /// <summary>
        /// Articulation has no sign gate and can reverse within a single call.
        /// </summary>
        private void SetArticulationAutoCenter()
        {
            if (ArticulationHinge && HasValue(NormalizedArticulationCmd) && engineOn)
            {
                SetArticulationAutoCenter(NormalizedArticulationCmd);
            }
            else
            {
                LockArticulationAutoCenter();
            }
        }

        /// <summary>
        /// Left and right steer are decided independently from the same NormalizedSteer, so if one
        /// slot is empty the other still moves.
        /// </summary>
        private void SetLeftWheelSteer()
        {
            if (LeftWheelSteerHinge && HasValue(NormalizedSteer) && engineOn)
            {
                SetLeftWheelSteer(NormalizedSteer);
            }
            else
            {
                LockLeftWheelSteer();
            }
        }

        private void SetRightWheelSteer()
        {
            if (RightWheelSteerHinge && HasValue(NormalizedSteer) && engineOn)
            {
                SetRightWheelSteer(NormalizedSteer);
            }
            else
            {
                LockRightWheelSteer();
            }
        }

        /// <summary>
        /// Lean follows the steer pattern, with both sides reading NormalizedFrontWheelsLeanCmd.
        /// </summary>
        private void SetLeftWheelLean()
        {
            if (LeftWheelLeanHinge && HasValue(NormalizedFrontWheelsLeanCmd) && engineOn)
            {
                SetLeftWheelLean(NormalizedFrontWheelsLeanCmd);
            }
            else
            {
                LockLeftWheelLean();
            }
        }

        private void SetRightWheelLean()
        {
            if (RightWheelLeanHinge && HasValue(NormalizedFrontWheelsLeanCmd) && engineOn)
            {
                SetRightWheelLean(NormalizedFrontWheelsLeanCmd);
            }
            else
            {
                LockRightWheelLean();
            }
        }

        /// <summary>
        /// The lift cylinders are decided separately from their own commands, so one side can move
        /// while the other is held.
        /// </summary>
        private void SetLeftLiftCylinder()
        {
            if (LeftLiftCylinderPrismatic && HasValue(NormalizedLeftLiftCylinderCmd) && engineOn)
            {
                SetLeftLiftCylinder(NormalizedLeftLiftCylinderCmd);
            }
            else
            {
                LockLeftLiftCylinder();
            }
        }

        private void SetRightLiftCylinder()
        {
            if (RightLiftCylinderPrismatic && HasValue(NormalizedRightLiftCylinderCmd) && engineOn)
            {
                SetRightLiftCylinder(NormalizedRightLiftCylinderCmd);
            }
            else
            {
                LockRightLiftCylinder();
            }
        }

        /// <summary>
        /// No sign gate here either, and an empty drawbar slot leads only to the early return in
        /// LockDrawbarShift.
        /// </summary>
        private void SetDrawbarShift()
        {
            if (DrawbarShiftHinge && HasValue(NormalizedDrawbarShiftCmd) && engineOn)
            {
                SetDrawbarShift(NormalizedDrawbarShiftCmd);
            }
            else
            {
                LockDrawbarShift();
            }
        }

        /// <summary>
        /// Each Is*InRange helper pairs a constraint with its cached range controller for
        /// IsConstraintInRange. The Is*Active properties use the tip, side shift, circle, ripper
        /// and articulation helpers.
        /// </summary>
        private bool IsMoldboardSideShiftInRange()
        {
            return IsConstraintInRange(MoldboardSideShiftPrismatic, _moldboardSideShiftRangeController);
        }

        private bool IsCircleRotationInRange()
        {
            return IsConstraintInRange(CircleRotationHinge, _circleRotationRangeController);
        }

        private bool IsRipperInRange()
        {
            return IsConstraintInRange(RipperPrismatic, _ripperRangeController);
        }

        private bool IsMoldboardTipInRange()
        {
            return IsConstraintInRange(MoldboardTipPrismatic, _moldboardTipRangeController);
        }

        private bool IsArticulationAutoCenterInRange()
        {
            return IsConstraintInRange(ArticulationHinge, _articulationRangeController);
        }

        private bool IsLeftWheelSteerInRange()
        {
            return IsConstraintInRange(LeftWheelSteerHinge, _leftWheelSteerRangeController);
        }

        private bool IsRightWheelSteerInRange()
        {
            return IsConstraintInRange(RightWheelSteerHinge, _rightWheelSteerRangeController);
        }


        private bool IsLeftWheelLeanInRange()
        {
            return IsConstraintInRange(LeftWheelLeanHinge, _leftWheelLeanRangeController);
        }

        private bool IsRightWheelLeanInRange()
        {
            return IsConstraintInRange(RightWheelLeanHinge, _rightWheelLeanRangeController);
        }

        private bool IsLeftLiftCylinderInRange()
        {
            return IsConstraintInRange(LeftLiftCylinderPrismatic, _leftLiftCylinderRangeController);
        }

        private bool IsRightLiftCylinderInRange()
        {
            return IsConstraintInRange(RightLiftCylinderPrismatic, _rightLiftCylinderRangeController);
        }

        private bool IsDrawbarShiftInRange()
        {
            return IsConstraintInRange(DrawbarShiftHinge, _drawbarShiftRangeController);
        }
        /// <summary>
        /// Switches the articulation hinge between two states, only when value differs from the
        /// last one applied. True turns the speed controller and its LockAtZeroSpeed off and
        /// enables the lock at position 0. False turns the speed controller and LockAtZeroSpeed
        /// back on and disables the lock. The ArticulationHinge check ensures the cached
        /// controllers exist.
        /// </summary>
        private void EnableAutoCenter(bool value)
        {
            if (ArticulationHinge && value != lastAutoCenterValue)
            {
                // Updated first so the four assignments below all read the new value.
                lastAutoCenterValue = value;
                _articulationSpeedController.Enable = !lastAutoCenterValue;
                _articulationSpeedController.LockAtZeroSpeed = !lastAutoCenterValue;
                _articulationLockController.Enable = lastAutoCenterValue;
                // On false the current position is written back unchanged, so only enabling moves
                // the lock target to 0.
                _articulationLockController.Position = lastAutoCenterValue ? 0 : _articulationLockController.Position;
                // Logged only on a real change, while the Set methods log on every call.
                print($"MOTO_DEBUG EnableAutoCenter {value}");
            }
        }
    }
}
