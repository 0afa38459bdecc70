/*
 * Describes recorded bike animation that can be sampled per frame, optimized from records, and
 * encoded to bytes.
 */
using System.Collections.Generic;

public interface IAnimationData {
	int TotalFrameCount { get; }
	BikeData Evaluate(float f);
	void Optimize(List<BikeData> records);
	byte[] EncodeToByteArray();
	float RaceTime {get;}
}
