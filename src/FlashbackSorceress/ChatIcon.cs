/*
 * The chat icon choices for the sorceress chapter, named as they stand.
 */
using UnityEngine;

namespace FlashbackSorceress {
	public enum ChatIcon {
		BIBLETHUMP,
		DOGGER,
		WUTFACE,
		KAPPA,
		POGCHAMP,
		RAGE,
		SALT,
		SLEEPER,
		WEASELKID,
		DANSGAME,
		FACEPALM,
		KAPPAPRIDE
	}
}
