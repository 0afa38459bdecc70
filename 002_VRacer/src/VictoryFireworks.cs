/*
 * Spawns fireworks along the track ahead of the main bike. LateUpdate tracks the bike's progress
 * along the track segments. Each time that progress reaches the next target segment, it places two
 * pooled side fireworks there and moves the target forward in steps of sideSpacing. After
 * globalFireworksDelay, a large particle firework is spawned and kept a fixed number of segments
 * ahead. Sounds play at particles that are dying or newly born, through a small rotating set of
 * emitter objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VictoryFireworks : MonoBehaviour {

    public int globalProgressOffset = 10;
    public GameObject globalFireworks;
    public float globalFireworksDelay = 2;
    public bool enableGlobal = true;

    public int sideProgressOffset = 5;
    public GameObject sideFireworks;
    public int sideSpacing = 3;

    public SimpleAudioEvent swoosh;
    public SimpleAudioEvent pow;

    private GameObject _globalFireworks;
    private List<GameObject> _sideFireWorks = new List<GameObject>();
    private List<float> _sideFireworksTiming = new List<float>();

    private BikeEngine _bike;
    private float _progress;
    public int _progressInt;
    public int _targetProgressInt;

    /// <summary>
    /// Reuses the first inactive instance and restamps its start time; otherwise instantiates a new
    /// one. The instance and timing lists stay index-aligned.
    /// </summary>
    private GameObject GetFireworkInstance()
    {
        for (int i = 0; i<_sideFireWorks.Count; i++)
        {
            if (!_sideFireWorks[i].activeInHierarchy)
            {
                _sideFireWorks[i].SetActive(true);
                _sideFireworksTiming[i] = Time.time;
                return _sideFireWorks[i];
               
            }
        }
        var go = Instantiate(sideFireworks, transform);
        _sideFireWorks.Add(go);
        _sideFireworksTiming.Add(Time.time);
        return go;
    }

    private void OnEnable()
    {
        // With the target back at 0, the first LateUpdate spawns at segment 0. If progress is then
        // 12 with spacing 3, the target jumps to 15.
        _targetProgressInt = 0;
    }

    private IEnumerator Start()
    {
        _bike = Globals.MainBike;
        yield return new WaitForSeconds(globalFireworksDelay);
        if (enableGlobal)
        {
            _globalFireworks = Instantiate(globalFireworks, transform);
        }
    }

    private void LateUpdate()
    {
        for (int i = 0; i < _sideFireWorks.Count; i++)
        {
            // Any instance active for more than two seconds is deactivated, which frees it for
            // reuse.
            if (_sideFireworksTiming[i]+2< Time.time)
            {
                _sideFireWorks[i].SetActive(false);
            }
        }
        //Sides
        _progress = Globals.Track.NearestTrackSegmentDetailed(_bike.transform.position, Mathf.FloorToInt(_progress));
        // Progress is offset ahead and wrapped by the segment count. For example, with 100
        // segments, 97.6 plus 5 rounds to 103 and wraps to 3.
        _progressInt = Mathf.RoundToInt(_progress + sideProgressOffset) % Globals.Track.TrackInfo.Count;

        if (_progressInt >= _targetProgressInt)
        {
            Vector3 pos, dir;
            var tIns = GetFireworkInstance().transform;
            // The two placements differ only in the last argument, 0 then 1, at the same
            // normalized position target / count.
            Globals.Track.TrackInfo.Position(_targetProgressInt * 1f / Globals.Track.TrackInfo.Count, out pos, out dir, 0f);
            tIns.position = pos;
            tIns.LookAt(pos + dir, Globals.Track.TrackInfo.GetUp(_targetProgressInt));

            var tIns2 = GetFireworkInstance().transform;
            Globals.Track.TrackInfo.Position(_targetProgressInt * 1f / Globals.Track.TrackInfo.Count, out pos, out dir, 1f);
            tIns2.position = pos;
            tIns2.LookAt(pos + dir, Globals.Track.TrackInfo.GetUp(_targetProgressInt));
            // The target advances in whole spacing steps until it passes progress. Progress 7,
            // target 6 and spacing 3 give a target of 9.
            while (_progressInt >= _targetProgressInt)
            {
                _targetProgressInt += sideSpacing;
            }
        }

        //Big firework :O
        if (_globalFireworks)
        {
            // The big firework sits at the centre of the segment globalProgressOffset ahead of the
            // floored progress.
            _globalFireworks.transform.position = Globals.Track.TrackInfo.Center(Mathf.FloorToInt(_progress + globalProgressOffset));
            // The buffer is sized to the current particle count each frame, and GetParticles
            // returns how many it filled.
            var p = new ParticleSystem.Particle[_globalFireworks.GetComponent<ParticleSystem>().particleCount];
            var num = _globalFireworks.GetComponent<ParticleSystem>().GetParticles(p);
            for (int i = 0; i < num; i++)
            {
                // Particles with less than a frame of life left play pow, and those within their
                // first frame play swoosh.
                if (p[i].remainingLifetime < Time.deltaTime)
                {
                    Play(pow, p[i].position);
                }
                if (p[i].remainingLifetime >= p[i].startLifetime - Time.deltaTime)
                {
                    Play(swoosh, p[i].position);
                }
            }
        }
    }

    private List<Transform> _src;
    private int _srcIndex;

    /// <summary>
    /// Four emitter transforms are created on first use. Each call moves the next one to the
    /// position and cycles, so the fifth call reuses the first.
    /// </summary>
    private void Play(SimpleAudioEvent evt, Vector3 position)
    {
        if (_src == null)
        {
            _src = new List<Transform>();

            for(int i = 0; i < 4; i++)
            {
                var t = new GameObject("sound").transform;
                t.transform.SetParent(transform);
                _src.Add(t);
            }
        }
        _src[_srcIndex].transform.position = position;
        evt.Play(_src[_srcIndex]);
        _srcIndex = (_srcIndex + 1) % _src.Count;
    }
}
