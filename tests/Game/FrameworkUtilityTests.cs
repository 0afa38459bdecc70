/*
 * Tests framework helpers: JTypeParsing text round-trips under a culture that writes decimals with
 * a comma, and its lenient parsing of other forms; MathUtils turning radius and step rotation; the
 * gear box's curve from turning radius to speed; and JSettings.SetField setting a field by name
 * from text.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

public class FrameworkUtilityTests : GameTest
{
    [Fact]
    public void ValuesWrittenAsTextReadBackExactlyInAnyCulture()
    {
        CultureInfo was = CultureInfo.CurrentCulture;
        // German formatting uses a comma as the decimal mark, so any writing or parsing tied to
        // the current culture would fail to round-trip here.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Color c = new Color(0.1f, 1f / 3f, 0.7f, 0.05f);
            // The 1e-7 component checks that very small values are written without losing
            // precision.
            Matrix4x4 m = Matrix4x4.TRS(new Vector3(0.1f, -2.3f, 1e-7f), Quaternion.Euler(12, 34, 56), new Vector3(0.3f, 0.3f, 1));
            string text = JTypeParsing.ColorToString(c);
            Assert.DoesNotContain("|", text + JTypeParsing.Matrix4x4ToString(m));
            Assert.Equal(c, JTypeParsing.ParseColor(text));
            Assert.Equal(m, JTypeParsing.ParseMatrix4x4(JTypeParsing.Matrix4x4ToString(m)));
            Quaternion q = new Quaternion(0.1f, 0.2f, 0.3f, 0.927f);
            Assert.Equal(q, JTypeParsing.ParseQuaternion(JTypeParsing.QuaternionToString(q)));
            Assert.Equal(new Vector3(1.5f, -2, 0.25f), JTypeParsing.ParseVector3(JTypeParsing.Vector3ToString(new Vector3(1.5f, -2, 0.25f))));
        }
        finally
        {
            // Restoring the culture in finally keeps it from leaking into other tests even if an
            // assertion fails.
            CultureInfo.CurrentCulture = was;
        }

        // Unity's Color.ToString form is accepted as input too.
        Assert.Equal(new Color(1, 0, 0, 1), JTypeParsing.ParseColor("RGBA(1.000, 0.000, 0.000, 1.000)"));
        // Three components give a colour with alpha 1.
        Assert.Equal(new Color(0, 0.5f, 1, 1), JTypeParsing.ParseColor("0,0.5,1"));
        Assert.Equal(default(Color), JTypeParsing.ParseColor(""));
        Assert.Equal(new Vector3(0, 1, 0), JTypeParsing.ParseVector3("(0.0, 1.0, 0.0)"));
        // Too few components give zero or identity instead of an error.
        Assert.Equal(Vector3.zero, JTypeParsing.ParseVector3("0"));
        Assert.Equal(Quaternion.identity, JTypeParsing.ParseQuaternion("0"));
        Assert.Equal(Matrix4x4.identity, JTypeParsing.ParseMatrix4x4("1,2,3"));
        Assert.True(JTypeParsing.ParseBool(JTypeParsing.BoolToString(true)));
        // Surrounding spaces and letter case are ignored.
        Assert.True(JTypeParsing.ParseBool(" TRUE "));
        // A non-zero number reads as true; words other than true read as false.
        Assert.True(JTypeParsing.ParseBool("2"));
        Assert.False(JTypeParsing.ParseBool("0"));
        Assert.False(JTypeParsing.ParseBool("yes"));
    }

    [Fact]
    public void ABikeTurningByAFixedStepTracesTheCircleItsRadiusGives()
    {
        Transform bike = new GameObject("bike").transform;
        bike.rotation = Quaternion.Euler(0, 30, 0);
        // The step length is 2 and the turn is 6 degrees per step; the loop checks that the bike
        // stays exactly this far from the centre.
        float radius = MathUtils.ComputeRotationRadius(2f, 6f);
        Vector3 centre = bike.position + bike.right * radius; // a positive turn about up goes right
        for (int i = 0; i < 30; i++)
        {
            MathUtils.TranslateAndRotate(bike, bike.forward, 2f, 6f, 1f, true);
            // Compared to three decimal places.
            Assert.Equal(radius, (bike.position - centre).magnitude, 3);
        }
        Assert.Equal(210f, bike.eulerAngles.y, 2); // half a turn after 30 steps of 6 degrees

        MathUtils.TranslateAndRotate(bike, bike.forward, 2f, 6f, 0.5f, false);
        // A grip of 0.5 turns 3 degrees instead of 6, so the heading goes from 210 to 213.
        Assert.Equal(213f, bike.eulerAngles.y, 2); // half the grip, half the turn

        // With no turn the radius is float.MaxValue; with no step and no turn it is 0.
        Assert.Equal(float.MaxValue, MathUtils.ComputeRotationRadius(2f, 0f));
        Assert.Equal(0f, MathUtils.ComputeRotationRadius(0f, 0f));
    }

    [Fact]
    public void TheTrackCurvatureIgnoresSlopeAndBank()
    {
        // Three points of a 50 m circle on a plane sloping 20 degrees, the right border beside the first.
        Quaternion slope = Quaternion.Euler(20, 0, 0);
        // Rotates a point at radius r about the up axis by the given degrees, then tilts it onto
        // the slope.
        Vector3 P(float degrees, float r) => slope * (Quaternion.Euler(0, degrees, 0) * new Vector3(r, 0, 0));
        // The fourth point is 8 m further out beside the first, and the 50 m radius is recovered
        // despite the slope.
        Assert.Equal(50f, MathUtils.ComputeRotationRadius(P(0, 50), P(10, 50), P(20, 50), P(0, 58)), 2);
        // Points on a straight line give float.MaxValue.
        Assert.Equal(float.MaxValue, MathUtils.ComputeRotationRadius(Vector3.zero, Vector3.forward, 2 * Vector3.forward, Vector3.right));
    }

    [Fact]
    public void TheAiSpeedPlanReadsBackTheSpeedOfATurnLinearlyBetweenItsSamples()
    {
        GearSettingsData gears = ScriptableObject.CreateInstance<GearSettingsData>();
        float[] ratios = { 12, 9, 7, 5.5f, 4.5f, 4 };
        for (int i = 0; i < 6; i++) gears.GearSettings[i] = new GearData { ratio = ratios[i] };
        // The rotation speed falls linearly from 1 to 0, and EvaluateRotationRadiusToSpeed builds
        // the curve from it.
        gears.MaxRotationSpeed = AnimationCurve.Linear(0, 1, 1, 0);
        gears.EvaluateRotationRadiusToSpeed();

        Keyframe[] keys = gears.rotationRadiusToSpeed.keys;
        Assert.Equal(11, keys.Length); // (0, 0) and speed 0 share their key
        for (int i = 1; i < keys.Length; i++)
        {
            Assert.Equal(keys[i].value, gears.GetSpeedFromRotationRadius(keys[i].time), 2);
            float midRadius = (keys[i - 1].time + keys[i].time) / 2;
            // The midpoint radius must give the mean of the two neighbouring speeds, which is true
            // only if the curve is linear between its keys.
            Assert.Equal((keys[i - 1].value + keys[i].value) / 2, gears.GetSpeedFromRotationRadius(midRadius), 2);
        }
        Assert.Equal(keys[1].inTangent, keys[0].outTangent);
        // Matching tangents at the first and last keys keep the ends linear too.
        Assert.Equal(keys[^1].inTangent, keys[^1].outTangent);
    }

    class Weapon : MonoBehaviour
    {
        public enum Mode { Single, Burst }
        public float damage = 1;
        public bool homing;
        public Mode mode;
        public Vector3 offset;
        /// <summary>
        /// A readonly field that SetField must refuse.
        /// </summary>
        public readonly int slots = 2;
    }

    class Missile : Weapon
    {
        /// <summary>
        /// A private field of the subclass, which SetField can still reach by name.
        /// </summary>
        private int _count = 3;
        public int Count => _count;
    }

    [Fact]
    public void SettingsLinesSetFieldsOfTheirOwnTypeAndRefuseTheRest()
    {
        Missile m = new GameObject("missile").AddComponent<Missile>();
        Assert.True(JSettings.SetField(m, "damage", "2.5"));
        Assert.True(JSettings.SetField(m, "homing", "1"));
        // Enum names match without regard to case.
        Assert.True(JSettings.SetField(m, "mode", "burst"));
        Assert.True(JSettings.SetField(m, "offset", "0,1.5,-2"));
        Assert.True(JSettings.SetField(m, "_count", "9"));
        Assert.Equal((2.5f, true, Weapon.Mode.Burst, new Vector3(0, 1.5f, -2), 9), (m.damage, m.homing, m.mode, m.offset, m.Count));

        Assert.False(JSettings.SetField(m, "damage", "lots"));
        Assert.False(JSettings.SetField(m, "mode", "Laser"));
        Assert.False(JSettings.SetField(m, "slots", "4"));
        Assert.False(JSettings.SetField(m, "speed", "4"));
        // Unparsable text, an unknown enum name, a readonly field, a missing field and a null
        // target all return false and leave the values as they were.
        Assert.False(JSettings.SetField(null, "damage", "4"));
        Assert.Equal(2.5f, m.damage);
        Assert.Equal(2, m.slots);
    }
}
