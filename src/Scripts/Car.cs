/*
 * Holds a car's renderer and its list of materials. An editor menu action gives the renderer fresh
 * copies of those materials.
 */
using UnityEngine;
using System.Collections.Generic;

public class Car : MonoBehaviour {
	
	public Renderer meshRenderer;
	public GameObject fbx;
	public enum Manufacturer {
		Unknown,
		Ford,
		Chevy,
		Toyota
	}
	
	[ContextMenu("Re-apply Car Materials")]
	public void ReapplyCarMaterials() {
		if(meshRenderer != null) {
			List<Material> copiedMaterials = new List<Material>();
			foreach(Material oldMaterial in carMaterials){
				// Each material is copied rather than shared, so later edits to the renderer don't
				// change the source assets; for example, a material named Paint is copied as
				// iPaint.
				Material newMaterial = new Material(oldMaterial);
				newMaterial.name = "i" + oldMaterial.name;
				copiedMaterials.Add(newMaterial);
			}
			meshRenderer.sharedMaterials = copiedMaterials.ToArray();		
		}
	}
	
	public Material[] carMaterials;
}
