/*
 * Defines the replay film editor: it holds the current film, tracks the selected shot, keyframe
 * and target, and edits them through add, remove and navigation calls, with the Can properties
 * reporting whether an edit is allowed. Keyframed objects are registered and typeMap maps int
 * types to them; films serialize to and load from strings.
 */
using System;
using System.Collections.Generic;

namespace Meltetor {
	public interface IFilmController {
		event Action OnSelectionChanged;
		event Action OnFilmChanged;
		event Action OnSelectedKeyframeEdited;

		VFilm Film { get; set; }
		Dictionary<int, IKeyFramed> typeMap { get; }
		IKeyFramed SelectedShotTarget { get; }
		VKeyFrame SelectedKeyFrame { get; }
		VShot SelectedShot { get; }

		void RegisterKeyFramed (IKeyFramed keyFramed);
		void Clear ();
		void CreateFilm ();
		void AcceptInput (bool state);
		string SerializeFilm ();
		void LoadFilm (string data);

		void SelectNextKey ();
		void SelectPreviousKey ();
		void AddKeyFrame (IKeyFramed controlled);

		bool CanAddShot { get; }
		bool CanRemoveShot { get; }
		bool CanRemoveSelectedKey { get; }

		void AddShot (IKeyFramed controlled);
		void RemoveShot ();
		void RemoveSelectedKey ();
		void SetShotType (IKeyFramed controlled);
	}
}
