/*
 * Serializable data holders for the promotion system. One records a pending game-info request: its
 * target object, result callback, index and loader state. The other pairs a list of resource types
 * with the games whose resources are ready.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PromotSystem
{
	[Serializable]
	public class GetGameInfoRequest{
		public GameObject item;
		public System.Action<List<PromotResponseBodyGameInfoAndResource>> callback;
		/// <summary>
		/// Invok Reques Check time for give up to request App Resource List to Update
		/// </summary>
		public int targetIndex;
		public PromotResourceInfoLoaderState state;
		/// <summary>
		/// Only the Success state counts as done.
		/// </summary>
		public bool isDone{ get { return state == PromotResourceInfoLoaderState.Success;}}
		/// <summary>
		/// Both the plain and the delayed requesting states count as in flight; every other state
		/// reads false.
		/// </summary>
		public bool InRequesting { get { return (state == PromotResourceInfoLoaderState.InRequesting || state == PromotResourceInfoLoaderState.DelayInRequesting);}}
		/// <summary>
		/// Signature for a method that takes one of these requests and reports a bool outcome.
		/// </summary>
		public delegate bool InvokRequestMethod(GetGameInfoRequest request);
	}

	[Serializable]
	public class PromotResourceReadyInfo
	{
		public List<PromotResourceType> resourceTypes = new List<PromotResourceType>();
		public List<PromotResponseBodyGameInfoAndResource> resourceReadyGames = new List<PromotResponseBodyGameInfoAndResource>();
	}




}
