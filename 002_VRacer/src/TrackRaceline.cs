/*
 * Relaxes a racing line across the track by treating each AiData sample as a particle that moves
 * across its track segment, pulled toward a straight line by tension from its neighbours and
 * slowed by friction. Each ComputeRaceLineStep accumulates forces, integrates velocity and turns
 * the moved position into a new raceLine value. Update runs one step per frame until
 * raceLineIteration steps are done, while ComputeRaceline runs them all at once.
 * BuildSpeedFromGearSettings then derives target speeds from the line's curvature with a backward
 * braking pass, and RefreshRenderer draws the line as a ribbon whose UV v carries speed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// TrackRaceLine. Compute the raceline for an AI-Mode.
/// </summary>
public class TrackRaceLine : Ribbon {
    Track                       _track;
    List<AiData>		        _aiData;
    public float                raceLineTension = 100;
    public int			        raceLineIteration = 1000;
    public float	            upOffset = 0.1f;
    public float                dt = 0.05f;
    [Range(0,1)]
    public float	            friction = 0.1f;
    [Range(0,1)]
    public float                propagation = 1;
    [Range(0.1f, 1)]
    public float                earlyBrake = 0.6f;
    public bool                 autoUpdate = true;
    public bool                 autoRefreshRenderer = false;
    public bool                 manualUpdate = false;
    public bool                 clear = false;
    [SerializeField]
    private int                 _currentCount=0;
    /// <summary>
    /// Largest change of any raceLine value in the last step, which shows how close the line is to
    /// settling.
    /// </summary>
    public float                error=0;
    /// <summary>
    /// Set by the most recent compute call. RefreshRenderer reads it to decide whether to close the
    /// ribbon into a loop.
    /// </summary>
    bool                        _loop = true;

    void Start() {
        if (_aiData == null) {
            _aiData = GetComponent<Track>().TrackInfo._aiData;
        }
    }

    void Update() {
        // clear is reset only on a frame that steps, so while both update flags are off,
        // ClearRaceline runs again every frame.
        if (clear) {
            ClearRaceline();
        }
        if (autoUpdate || manualUpdate) {
            // manualUpdate works as a one-shot request for a single step.
            manualUpdate = false;
            clear = false;
            if (_currentCount < raceLineIteration) {
                ComputeRaceLineStep();
                if (autoRefreshRenderer) { 
                    RefreshRenderer();
                }
            }
        }                
    }

    public void OnDrawGizmosSelected() {
        if (!Globals.Exists || _aiData == null)
            return;

        Gizmos.color = Color.magenta;
        foreach (AiData data in _aiData) {
            // Magenta: a vertical stick at each sample, speed/10 long, placed through this
            // object's transform.
            Gizmos.DrawLine(transform.TransformPoint(data.RaceLinePosition), transform.TransformPoint(data.RaceLinePosition + data.speed / 10.0f * data.up));
        }

        Gizmos.color = Color.yellow;
        foreach (AiData data in _aiData) {
            // Yellow: spans from the speed height up to the maximum possible speed height, so it
            // shows how far each sample is below top speed. These points are not transformed.
            Gizmos.DrawLine(data.RaceLinePosition + Globals.CurrentGearSettings.MaxPossibleSpeed / 10.0f * data.up, data.RaceLinePosition + data.speed / 10.0f * data.up);
        }
    }

    public void SetData( List<AiData> data) {
        _aiData = data;
    }

    /// <summary>
    /// Computes the raceline.
    /// </summary>
    /// <param name="loop">If set to <c>true</c> loop.</param>
    public void ComputeRaceline(TrackInfo trackInfo, bool loop=true) {
        _loop = loop;
        // Disabling the component stops Update from adding further steps after the batch.
        enabled = false;
        _aiData  = trackInfo._aiData;
        ClearRaceline();
        for (int i=0;i<raceLineIteration;++i) {
            ComputeRaceLineStep(loop);
        }
    }

    /// <summary>
    /// Builds the ribbon the first time it is read.
    /// </summary>
    public MeshRenderer TrackHelper {
        get {
            if (_renderer == null) {
                RefreshRenderer();
            }
            return _renderer;
        }
    }


    public void BuildSpeedFromGearSettings(GearSettingsData gears) {
        BuildRacelineInfo();
        if (gears != null) {
            for (int i = 0; i < _aiData.Count; ++i) {
                // Each sample's speed is the lower of the gear maximum and the speed allowed by
                // its curve radius.
                _aiData[i].speed = Mathf.Min(gears.MaxPossibleSpeed, gears.GetSpeedFromRotationRadius(_aiData[i].radiusOnRaceLine));
            }

            // Walks backwards so that slowdowns carry toward earlier samples. If a sample is
            // slower than the one before it, that earlier sample is capped at the slower speed
            // plus what braking can shed over the gap. For example, with 10 m between centres and
            // 72 km/h before (20 m/s, so deltaT is 0.5 s), Brake returning 20 and earlyBrake 0.6
            // give deltaSpeed 6. A next speed of 50 then caps the earlier one at 56. There is no
            // wrap from the first sample back to the last.
            for (int i = _aiData.Count - 1; i > 0; --i) {
                if (_aiData[i].speed < _aiData[i - 1].speed) {
                    float deltaT = (_aiData[i].center - _aiData[i - 1].center).magnitude / (_aiData[i - 1].speed / 3.6f);
                    float deltaSpeed = gears.Brake(_aiData[i - 1].speed, 1) * deltaT * earlyBrake;
                    _aiData[i - 1].speed = Mathf.Min(_aiData[i].speed + deltaSpeed, _aiData[i - 1].speed);
                }
            }
        }
    }

    public void BuildRacelineInfo() {
        // Fills the curvature data, including radiusOnRaceLine, which BuildSpeedFromGearSettings
        // reads right after this call.
        TrackInfo.ComputeCurvatureOnRaceline(_aiData);
        TrackInfo.ComputeCurvatureOnCenterLine(_aiData);        
    }

    private void ClearRaceline() {
        _currentCount = 0;
        for (int i=0;i<_aiData.Count;++i) {
            // Every sample restarts from raceLine 0.5 with zero force and velocity, so relaxation
            // starts from rest.
            _aiData[i].raceLine = 0.5f;
            _aiData[i].Force = Vector3.zero;
	        _aiData[i].V = Vector3.zero;
        }
    }

    public void ComputeRaceLineStep(bool loop=true) {
        _loop = loop;
        for (int i=0;i<_aiData.Count;++i) {
            _aiData[i].Force = Vector3.zero;
	    }

        // On an open line the first and last samples get no force computation of their own,
        // although their neighbours still push them. On a loop the indices wrap in ComputeForce.
        int end = _aiData.Count + (loop ? 0 : -1);
        for (int i= (loop ? 0 : 1) ;i< end;++i) {
            ComputeForce(i);
	    }
        error = 0;
        for (int i=0;i<_aiData.Count;++i) {
            AiData data = _aiData[i];
            // Damped explicit Euler: velocity moves toward the force while friction removes a
            // share proportional to the current velocity.
            data.V += dt * (data.Force - data.V * friction);
            float raceline = data.NormalizedPositionOnSegment(data.RaceLinePosition + data.V * dt);
	        // Measured before the new value is stored, so error is the largest per-sample change
	        // in this step.
	        error = Mathf.Max(error, Mathf.Abs(data.raceLine - raceline));
	        data.raceLine = raceline;            
	    }
        _currentCount++;
    }

    private void ComputeForce(int i) {
        // Modulo wraps the neighbours, so for i = 0 prev is the last sample.
        int prev = (i - 1 + _aiData.Count) % _aiData.Count;
        int next = (i + 1) % _aiData.Count;
            
        Vector3 prevPerp = _aiData[prev].RaceLinePosition - _aiData[i].RaceLinePosition;
        Vector3 nextPerp = _aiData[next].RaceLinePosition - _aiData[i].RaceLinePosition;
        // On a straight run the two unit vectors cancel and F is zero. At a bend they add up
        // toward the inside of the bend, and F points the other way. The sample takes -2F while
        // each neighbour takes propagation * F, so with propagation 1 the total force added is
        // zero.
        Vector3 F = -raceLineTension * (nextPerp.normalized + prevPerp.normalized);
        _aiData[prev].Force += propagation * F;
        _aiData[next].Force += propagation * F;
        _aiData[i].Force -= 2 * F;
    }

    [ContextMenu("RefreshRenderer")]
    public void RefreshRenderer() {

        if (material == null )
        {
            // Falls back to the TrackManager helper material when none is assigned.
            material = JMonoSingleton<TrackManager>.Instance.trackHelperMaterial;
        }
        
        Create("TrackRaceline");
        int count = _aiData.Count;
        // Two vertices per sample, one on each side of the line, make a strip 2 units wide, lifted
        // by upOffset along up.
        float halfWidth = 1;
        _vertices.Clear();
        _uvs.Clear();
        _triangles.Clear();
        _mesh.Clear();
        for (int i=0;i<count;++i) {
            Vector3 c = _aiData[i].RaceLinePosition - halfWidth * _aiData[i].right + upOffset * _aiData[i].up;
            _vertices.Add(c);
            _vertices.Add(c + 2 * halfWidth * _aiData[i].right);
            // UV v carries the speed so the material can colour the strip by speed.
            _uvs.Add(new Vector2(0, _aiData[i].speed));
            _uvs.Add(new Vector2(1, _aiData[i].speed));
        }
        _mesh.SetVertices(_vertices);
        _mesh.SetUVs(0,_uvs);
        // Vertex 2i is the left edge and 2i+1 the right edge. Each pair of consecutive samples is
        // joined by two triangles.
        for (int i=0;i<count-1;++i) {
            _triangles.Add(i*2);
            _triangles.Add((i+1)*2);
            _triangles.Add(i*2+1);
            
            _triangles.Add((i+1)*2);
            _triangles.Add((i+1)*2+1);
            _triangles.Add(i*2+1);
        }

        // _loop comes from the last compute call. When set, a closing quad joins the last pair to
        // the first, if there is one.
        if ( _loop && count > 0 ) {
            _triangles.Add((count-1)*2);
            _triangles.Add(0);
            _triangles.Add((count-1)*2+1);
            _triangles.Add(0);
            _triangles.Add(1);
            _triangles.Add((count-1)*2+1);
        }

        _mesh.SetTriangles(_triangles,0);
        _mesh.RecalculateBounds();        
    }
}
