/*
 * Shared state and lane logic for AI bikes. Init caches the opponent's components and settings and
 * picks a starting lane (apex) from the bike's lateral position on the track. SelectLane then
 * changes that lane when an AI ahead is close in the same lane, or at random. ElasticToTrack pulls
 * a transform sideways toward the nearest ideal-line sample that subclasses fill in Process. Init
 * must run before Process, SelectLane or ElasticToTrack, since they read the cached opponent and
 * settings.
 */
using UnityEngine;
using Meltetor;

public class BikeAIBase : MonoBehaviour
{
    public int apex;

    [Range(0.5f, 1.5f)]
    public float _aiSpeedFactor = 1f;
    public int changeLaneForFrontOpponentSegmentDistance = 5;
    /// <summary>
    /// SelectLane switches at random when Random.value exceeds this, so 0.995 gives about a 0.5%
    /// chance per call.
    /// </summary>
    public float randomSwitchLane = 0.995f;

    public bool doElastic = true;

    [Header("Debug")]
    public bool drawGizmos = true;
    public bool drawReplay = false;
    public bool drawRecord = false;
    public float gizmosScale = 1;

    protected Gears _gears;
    protected BikeFloorCollision _bikeFloor;

    protected Opponent _opponent;
    protected AISettingsData settings;
    protected BikeData _nearest = new BikeData();
    protected BikeData _nearestWithOffset = new BikeData();

    protected float _sampleProgress = 0;
    protected BikeFx _bikeFx;

    public virtual void Init(Opponent opponent)
    {
        settings = OpponentManager.Instance.aiSettings;
        _opponent = opponent;
        _bikeFx = _opponent.bike.GetComponent<BikeFx>();
        _gears = _opponent.bike.GetComponent<Gears>();
        _bikeFloor = _opponent.bike.GetComponent<BikeFloorCollision>();
        // Maps a normalized position of 0.15..0.85 across the segment to 0..1; Lerp clamps the
        // result, so apex lands in 0..3. For 0.3: (0.3 − 0.15) / 0.7 ≈ 0.21, times 3 ≈ 0.64, which
        // rounds to lane 1.
        var offsetInScreenAbscissa = ( Globals.Track.TrackInfo.NormalizedPositionOnNearestSegment( transform.position ) - 0.15f) / 0.70000005f;
        apex = Mathf.RoundToInt(Mathf.Lerp(0, 3, offsetInScreenAbscissa));
    }

    public virtual void Process()
    {
    }

    protected void SelectLane()
    {
        if (_opponent.rankInRace > 1)
        {
            Opponent opponent = OpponentManager.Instance.GetOpponentInFront(_opponent.rankInRace);

            // An AI ahead in the same lane within this progress gap forces a switch and skips the
            // random check.
            if (opponent.bike.AI != null && opponent.bike.AI.apex == apex && opponent.bike.progress.Full - _opponent.bike.progress.Full <= changeLaneForFrontOpponentSegmentDistance)
            {
                SwitchLane();
                return;
            }
        }

        if (UnityEngine.Random.value > randomSwitchLane)
        {
            SwitchLane();
        }
    }

    void SwitchLane()
    {
        // Edge lanes can only move inward; inner lanes move one step either way with equal odds.
        if (apex == 0)
        {
            apex = 1;
            return;
        }
        if (apex == AiData.apexCount - 1)
        {
            apex--;
            return;
        }
        apex += (UnityEngine.Random.value >= 0.5f) ? 1 : -1;
    }

    public void OnDrawGizmos()
    {
        if (_opponent != null)
        {
            _opponent.DrawDebug(drawRecord, drawReplay);
        }
        else return;

        if (drawGizmos && _opponent.bike != null)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(Track.OnFloor(_nearest.Position, _opponent.bike.transform.up), 0.5f * gizmosScale);

            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(Track.OnFloor(_nearestWithOffset.Position, _opponent.bike.transform.up), 0.5f * gizmosScale);
            Gizmos.color = Color.cyan;

            // Drawing in the bike's local space places the cyan box over the sensor window ahead
            // of the bike.
            Gizmos.matrix = _opponent.bike.transform.localToWorldMatrix;
            Gizmos.DrawWireCube((settings.sensorRange.x + settings.sensorRange.y) / 2f * Vector3.forward, new Vector3(settings.sensorRadius * 2f, 0.1f, settings.sensorRange.y - settings.sensorRange.x));
        }
    }

    public void ElasticToTrack(Transform tr)
    {
        if (doElastic)
        {
            float signedDistance = 0;

            // Positive when the ideal-line sample lies along its Right vector from the transform.
            signedDistance = Vector3.Dot(_nearest.Right, (_nearest.Position - tr.position));
            // Beyond elasticDistance the excess is removed at once, keeping the transform inside
            // that band; with a band of 5 and a distance of 8 it moves 3 toward the sample.
            if (signedDistance > settings.elasticDistance)
            {
                tr.Translate((signedDistance - settings.elasticDistance) * _nearest.Right, Space.World);
            }
            if (-signedDistance > settings.elasticDistance)
            {
                tr.Translate((signedDistance + settings.elasticDistance) * _nearest.Right, Space.World);
            }

            // The extra pull scales with bank amount and uses the distance measured before the
            // clamp: bank 0.5, distance 8 and factor 0.05 give a step of 0.2.
            tr.Translate(Mathf.Abs(_opponent.bike.BankAmount) * signedDistance * ((_bikeFloor.nearOrOnBorder ? settings.elasticFactor.y : settings.elasticFactor.x)) * _nearest.Right, Space.World);
        }
    }
}
