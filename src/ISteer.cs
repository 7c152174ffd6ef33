namespace VehicleDynamics
{
    /// <summary>
    /// A machine that steers from one normalized command.
    /// </summary>
    public interface ISteer
    {
        /// <summary>
        /// Steering command in -1..1.
        /// </summary>
        float NormalizedSteer { get; set; }
        float Effectiveness { get; set; }
        float CurrentSteer { get; }
    }
}
