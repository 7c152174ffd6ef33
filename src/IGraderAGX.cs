namespace VehicleDynamics
{
    /// <summary>
    /// A motor grader's commands, each in -1..1, and the readouts of its joints.
    /// </summary>
    public interface IGraderAGX
    {
        float NormalizedMoldboardTipSpeedCmd { get; set; }
        float NormalizedMoldboardSideShiftSpeedCmd { get; set; }
        float NormalizedCircleRotationSpeedCmd { get; set; }
        float NormalizedRipperSpeedCmd { get; set; }
        float NormalizedArticulationCmd { get; set; }
        float NormalizedLeftWheelSteerCmd { get; set; }
        float NormalizedRightWheelSteerCmd { get; set; }
        float NormalizedFrontWheelsLeanCmd { get; set; }
        float NormalizedLeftLiftCylinderCmd { get; set; }
        float NormalizedRightLiftCylinderCmd { get; set; }
        float NormalizedDrawbarShiftCmd { get; set; }
        bool NormalizedArticulationAutoCenterCmd { get; set; }

        /// <summary>
        /// Angles in degrees, sign reversed from the joint's own; positions in metres.
        /// </summary>
        float MoldboardTipValue { get; }
        float MoldboardSideShiftValue { get; }
        float CircleRotationValue { get; }
        float ArticulationValue { get; }
        float SteerValue { get; }
        float LeanValue { get; }
        float LeftLiftCylinderValue { get; }
        float RightLiftCylinderValue { get; }
        float DrawbarShiftValue { get; }

        /// <summary>
        /// True while the joint is commanded to move and is within its range.
        /// </summary>
        bool IsMoldboardTipActive { get; }
        bool IsMoldboardSideShiftActive { get; }
        bool IsCircleRotationActive { get; }
        bool IsRipperActive { get; }
        bool IsArticulationAutoCenterActive { get; }

        /// <summary>
        /// 1 for positive articulation, 2 for negative, 0 when straight.
        /// </summary>
        int ArticulationDirection { get; }
        bool InputsBlocked { get; set; }
    }
}
