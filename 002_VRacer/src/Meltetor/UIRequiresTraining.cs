/*
 * A state condition that holds only once race history XP is above zero.
 */
using Meltetor.StateMachines;

namespace Meltetor {
	
public class UIRequiresTraining : StateActivatedAdditionalCondition 
{
	public override bool AdditionalCondition () {
		return Globals.Profile.raceHistory.xp > 0;		
	}
}

}
