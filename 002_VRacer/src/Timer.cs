/*
 * Timers that share a start time and a started flag, with each subclass defining how Current is
 * computed. CountDownTimer and ForwardTimer measure wall-clock time from Time.time, while
 * ForwardTimerManualUpdate counts frames that callers add through IncrementFrame and converts them
 * at a fixed rate. Its time therefore depends on how often it is stepped, not on elapsed real
 * time. Times are floored to whole milliseconds, and static helpers format seconds as minutes,
 * seconds and milliseconds.
 */
using System;
using System.Text;
using UnityEngine;

public class Timer
{
    /// <summary>
    /// -1 until Start runs; Start only records it once, and later calls are ignored while started.
    /// </summary>
    protected float _startTime = -1;

    protected bool _started = false;

    /// <summary>
    /// Frames added per IncrementFrame call, so 0.5 makes manual-update timers run at half rate.
    /// </summary>
    public static float animationSpeed = 1;
    
    /// <summary>
    /// Display shows "---" for any time at or above this value.
    /// </summary>
    public static float MAXTIME = 100000;

    public void Start()
    {
        if (!_started)
        {
            _startTime = Time.time;
            _started = true;
            Shader.SetGlobalFloat("_GlobalTime", Current);
        }
    }

    public virtual float CurrentOrFinal => 0;
    
    public virtual float Current => 0;
    public virtual void IncrementFrame() { }


    /// <summary>
    /// Reused for each call on the same timer, and only the digit slots are rewritten, so the ':'
    /// separators at positions 2 and 5 stay in place.
    /// </summary>
    private StringBuilder _display = null;
    
    public string DisplayCurrentOrFinal()
    {
        if (_display == null)
            _display = new StringBuilder("00:00:000");
        
        // Rounded to whole milliseconds, then split. For example 125.4567 s gives 125457 ms, which
        // is 2 minutes, 5 seconds and 457 ms, shown as "02:05:457". The two minute slots cover 0
        // to 99 minutes.
        var time = Mathf.RoundToInt(CurrentOrFinal*1000);
        int minutes = time / 60000;
        time %= 60000;
        int seconds = time / 1000;
        int miliseconds = time % 1000;
        
        _display[0] = (char)('0'+minutes/10);
        _display[1] = (char)('0'+minutes%10);

        _display[3] = (char)('0'+seconds/10);
        _display[4] = (char)('0'+seconds%10);
        
        _display[6] = (char)('0'+miliseconds/100);
        _display[7] = (char)('0'+(miliseconds%100)/10);
        _display[8] = (char)('0'+miliseconds%10);
        
        return _display.ToString();
    }

    /// <summary>
    /// Zero counts as "+". Minutes appear only from 60 s upward, and seconds are padded to two
    /// digits only then. For example 75.25 gives "+1:15:250", and 1.5 gives "+1:500".
    /// </summary>
    public static string DisplayDeltaTime(float time)
    {
        string result = time >= 0 ? "+" : "-";

        int miliseconds = Mathf.RoundToInt(Mathf.Abs(time) * 1000);
        bool longTime = miliseconds >= 1000 * 60;
        if (longTime)
            result += (miliseconds / (1000 * 60)).ToString() + ":";
        miliseconds = miliseconds % (1000 * 60);

        if (miliseconds < 10000 && longTime)
            result += "0";
            
        result += (miliseconds / 1000).ToString();
        miliseconds = miliseconds % 1000;
        
        result += ":";

        if (miliseconds < 100)
            result += "0";
        if (miliseconds < 10)
            result += "0";
            
        result += miliseconds.ToString();

        return result;
    }

    /// <summary>
    /// The minute field is always present, with "0" below one minute. Rounding happens first, so
    /// 59.9996 s becomes 60000 ms and shows as "1:00:000".
    /// </summary>
    public static string Display(float ti)
    {
        if (ti < 0 || ti >= MAXTIME)
            return "---";

        string result = "";
        
        var miliseconds = Mathf.RoundToInt(ti*1000);
        if (miliseconds < 60000)
        {
            result += "0";
        }
        else
        {
            result += (miliseconds/60000).ToString();
        }

        miliseconds %= 60000;
        if (miliseconds < 10000)
        {
            result += ":0";
        }
        else
        {
            result += ":";
        }
        
        result += (miliseconds/1000).ToString();
        
        miliseconds %= 1000;
        
        result += ":";

        if (miliseconds < 100)
            result += "0";
        if (miliseconds < 10)
            result += "0";
        
        result += miliseconds.ToString();
        
        return result;
    }
    
    /// <summary>
    /// Takes milliseconds.
    /// </summary>
    public static string Display(int t)
    {
        return Display(t*0.001f);
    }

    public static string DisplayScore(int value)
    {
        // Groups thousands with the current culture's separator, for example 1234567 becomes
        // "1,234,567" under an English culture.
        return $"{value:#,0}";
    }

    /// <summary>
    /// Truncates toward negative infinity at millisecond precision, so 1.23456 becomes 1.234.
    /// </summary>
    protected float FloorMilliseconds(float t)
    {
        return Mathf.FloorToInt(t*1000)*0.001f;
    }

    /// <summary>
    /// Moving the start earlier makes wall-clock timers read later. ForwardTimerManualUpdate's
    /// Current ignores _startTime, so it is unaffected.
    /// </summary>
    public void IncrementTime(float inc)
    {
        _startTime -= inc;
    }
}

public class CountDownTimer : Timer
{
    private float _countdownTime;

    private bool _finished = false;

    public bool Finished => _finished;

    public event Action OnFinished;

    public CountDownTimer(float countdownTime)
    {
        _countdownTime = countdownTime;
    }

    /// <summary>
    /// 1 before start, falling toward 0 as the countdown runs.
    /// </summary>
    public float NormalizedTime => Current / _countdownTime;

    public override float CurrentOrFinal => Current;

    public override float Current
    {
        get
        {
            if (!_started)
                return _countdownTime;
            // Max keeps elapsed time from going negative after AddTime. For example a 30 s
            // countdown after 12.3456 s reads 17.654.
            return FloorMilliseconds(_countdownTime - Mathf.Max(0,(Time.time-_startTime)));
        }
    }

    public void AddTime(float time)
    {
        // Shifts the start later, but no later than now. For example, 25 s into a 30 s countdown,
        // adding 10 leaves 15 s; adding 40 is capped, which leaves the full 30 s.
        _startTime = Mathf.Min(_startTime+time, Time.time);
    }

    /// <summary>
    /// Must be polled, and the callback fires at most once. It compares unfloored elapsed time, so
    /// it can fire a moment before Current reads zero.
    /// </summary>
    public void CheckFinished()
    {
        if (!_started)
            return;

        if (!_finished && Time.time - _startTime >= _countdownTime)
        {
            _finished = true;
            if (OnFinished != null)
                OnFinished();
        }
    }
}

public class ForwardTimer : Timer
{
    private float _finalTime = -1;

    public float FinalTime => _finalTime;

    /// <summary>
    /// Before Stop, _finalTime is -1, so the live time is returned.
    /// </summary>
    public override float CurrentOrFinal => _finalTime > 0 ? _finalTime : Current;

    public override float Current
    {
        get
        {
            if (_started)
                return FloorMilliseconds(Time.time - _startTime);
            if (_finalTime > 0)
                return _finalTime;
            return 0;
        }
    }

    public void Stop()
    {
        if (_started)
        {
            _started = false;
            _finalTime = FloorMilliseconds(Time.time - _startTime);
        }
        
    }
}

public class ForwardTimerManualUpdate : Timer
{
    /// <summary>
    /// Frames per second of race time, so 135 counted frames read as 1.5 s.
    /// </summary>
    public static float fixedFramePerSecond = 90;
    
    private float _frameCountSinceStart = 0;
    private float _finalTime = -1;

    public float FinalTime => _finalTime;

    public override void IncrementFrame()
    {
        if (_started)
            _frameCountSinceStart += animationSpeed;
    }

    public override float CurrentOrFinal => _finalTime > 0 ? _finalTime : Current;

    public override float Current
    {
        get
        {
            if (_started)
                return FloorMilliseconds(_frameCountSinceStart / fixedFramePerSecond);
            if (_finalTime > 0)
                return _finalTime;
            return 0;
        }
    }

    public int CurrentFrameInt
    {
        get => Mathf.FloorToInt(_frameCountSinceStart);
        set
        {
            // Negative values are clamped to zero.
            _frameCountSinceStart = Math.Max(0, value);
        }
    }
    
    public float CurrentFrame => _frameCountSinceStart;

    public void Stop()
    {
        if (_started)
        {
            // Current must be read while _started is still true, because once stopped it returns
            // _finalTime, which is still -1 at this point.
            _finalTime = Current;
            _started = false;
        }
    }
}
