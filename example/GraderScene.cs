namespace VehicleDynamics.AGX.Example
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Does Unity's part for the grader: builds its scene, sends its messages and steps the
    /// stand-in physics. The example and the tests both run the grader through it.
    /// </summary>
    public class GraderScene
    {
        /// <summary>
        /// Unity's default physics step, in seconds.
        /// </summary>
        public const float FixedDeltaTime = 0.02f;

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public readonly GraderController Grader = new GraderController();
        /// <summary>
        /// The scene's joints by the name of the grader's slot that holds them.
        /// </summary>
        public readonly Dictionary<string, AGXUnity.Constraint> Joints = new Dictionary<string, AGXUnity.Constraint>();
        private bool _enabled = true;

        /// <summary>
        /// Puts a joint in every constraint slot but the empty ones named, each within -1..1 (radians
        /// for a hinge, metres for a prismatic), as Unity's loader would; starts the engine and
        /// sends Start.
        /// </summary>
        public GraderScene(params string[] emptySlots)
        {
            foreach (FieldInfo slot in typeof(GraderController).GetFields(Members))
            {
                if (slot.FieldType != typeof(AGXUnity.Constraint) || emptySlots.Contains(slot.Name))
                {
                    continue;
                }

                AGXUnity.Constraint joint = AGXUnity.Constraint.Create(slot.Name.EndsWith("Prismatic") ? AGXUnity.ConstraintType.Prismatic : AGXUnity.ConstraintType.Hinge);
                AGXUnity.RangeController range = joint.GetController<AGXUnity.RangeController>();
                range.Range = new AGXUnity.RangeReal { Min = -1f, Max = 1f };
                range.Enable = true;
                slot.SetValue(Grader, joint);
                Joints[slot.Name] = joint;
            }

            Grader.engineOn = true;
            Grader.SendMessage("Start");
        }

        /// <summary>
        /// Sets the grader's float or bool member of that name, whatever its access. False when it
        /// has no such settable member.
        /// </summary>
        public bool Set(string name, string value)
        {
            PropertyInfo property = typeof(GraderController).GetProperty(name, Members);
            FieldInfo field = typeof(GraderController).GetField(name, Members);
            Type type = property != null && property.CanWrite ? property.PropertyType : field?.FieldType;
            if (type != typeof(float) && type != typeof(bool))
            {
                return false;
            }

            object parsed = type == typeof(bool) ? bool.Parse(value) : float.Parse(value, CultureInfo.InvariantCulture);
            if (field != null)
            {
                field.SetValue(Grader, parsed);
            }
            else
            {
                property.SetValue(Grader, parsed);
            }

            return true;
        }

        /// <summary>
        /// One frame: FixedUpdate and Update while the grader is enabled, then the physics step.
        /// </summary>
        public void Frame()
        {
            if (_enabled)
            {
                Grader.SendMessage("FixedUpdate");
                Grader.SendMessage("Update");
            }

            foreach (AGXUnity.Constraint joint in Joints.Values)
            {
                joint.Step(FixedDeltaTime);
            }
        }

        /// <summary>
        /// Switches the grader component off; it gets no more frames.
        /// </summary>
        public void Disable()
        {
            _enabled = false;
            Grader.SendMessage("OnDisable");
        }

        /// <summary>
        /// Every IGraderAGX readout as Name=value, on one line.
        /// </summary>
        public string Readouts()
        {
            IEnumerable<string> readouts = typeof(IGraderAGX).GetProperties()
                .Where(readout => !readout.Name.StartsWith("Normalized"))
                .Select(readout => $"{readout.Name}={Format(readout.GetValue(Grader))}");
            return string.Join(" ", readouts);
        }

        private static string Format(object value)
        {
            // Rounding first and adding zero prints a tiny negative value as 0, not -0.
            return value is float number ? (Math.Round(number, 3) + 0.0).ToString(CultureInfo.InvariantCulture) : value.ToString();
        }
    }
}
