/*
 * Merges the enabled meshes of this object and its children into one mesh per material, and hides
 * the source renderers. Child meshes are moved into this object's local space and grouped by
 * shared material in a hashtable. A single material is written onto this object's own filter and
 * renderer, while several materials produce one new child per material.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Mesh/mgCombineChildren")]
public class mgCombineChildren : MonoBehaviour {
	public bool generateTriangleStrips = false;
	public void updateMesh() {

		// This object's own mesh is cleared first to keep the previous result out of the
		// collection below, because GetComponentsInChildren also returns this object's filter.
		if (transform.GetComponent<MeshFilter>()) {
			transform.GetComponent<MeshFilter>().mesh.Clear();
			transform.GetComponent<MeshFilter>().mesh = null;
		}

		// Collect meshes from the children
		Component[] filters  = GetComponentsInChildren( typeof(MeshFilter) );
		Matrix4x4 myTransform = transform.worldToLocalMatrix;
		
		// Collect all meshes from children, and their correct transform
		// Combine ones with the same material together via a hashtable
		Hashtable combines = new Hashtable();
		for (int i=0;i<filters.Length;i++)
		{
			MeshFilter filter = (MeshFilter)filters[i];
			Renderer curRenderer  = filters[ i ].GetComponent<Renderer>();

			MeshCombineUtility.MeshInstance instance = new MeshCombineUtility.MeshInstance ();
			instance.mesh = filter.sharedMesh;

			if( curRenderer != null && curRenderer.enabled && instance.mesh != null )
			{
				// World-to-local times the child's local-to-world puts the child's vertices in
				// this object's space.
				instance.transform = myTransform * filter.transform.localToWorldMatrix;

				Material[] materials = curRenderer.sharedMaterials;
				for (int m=0;m<materials.Length;m++)
				{
					// Materials beyond the submesh count reuse the last submesh, so 3 materials on
					// 2 submeshes give indices 0, 1, 1.
					instance.subMeshIndex = System.Math.Min(m, instance.mesh.subMeshCount - 1);

					ArrayList objects = (ArrayList)combines[materials[m]];
					if (objects != null)
					{
						objects.Add(instance);
					}
					else
					{
						objects = new ArrayList ();
						objects.Add(instance);
						combines.Add(materials[m], objects);
					}
				}

				// Disabled so the source is not drawn alongside the combined copy.
				curRenderer.enabled = false;
			}
		}	
		
		// For each material, combine all meshes and make a child of this gameobject
		foreach( DictionaryEntry de in combines ) {
			// obj - array of all meshes that share current material
			ArrayList obj = (ArrayList)de.Value;
			MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[]) obj.ToArray(typeof(MeshCombineUtility.MeshInstance));
			
			// With one material no extra child is needed; with no qualifying children this loop
			// never runs.
			if (combines.Count==1) {
				// We dont need to add any additional children for just one material, we can just
				// attach the meshes to ourselves.
				if( GetComponent( typeof(MeshFilter) ) == null )
					gameObject.AddComponent( typeof(MeshFilter) );
				if( !GetComponent("MeshRenderer") ) 
					gameObject.AddComponent<MeshRenderer>();
				MeshFilter meshFilter = GetComponent<MeshFilter>();
				meshFilter.mesh = MeshCombineUtility.Combine( instances, generateTriangleStrips );
				GetComponent<Renderer>().material = (Material)de.Key;
				GetComponent<Renderer>().enabled = true;
			}
			else
			{
				// We need to add a new child
				GameObject go = new GameObject( "Combined mesh" );
				go.transform.parent = transform;
				go.transform.localScale = Vector3.one;
				go.transform.localRotation = Quaternion.identity;
				// Identity local transform, because the combined vertices are already in this
				// object's space.
				go.transform.localPosition = Vector3.zero;
				go.AddComponent( typeof(MeshFilter) );
				go.AddComponent<MeshRenderer>();
				go.GetComponent<Renderer>().material = (Material)de.Key;
				MeshFilter meshFilter = go.GetComponent<MeshFilter>();
				meshFilter.mesh = MeshCombineUtility.Combine( instances, generateTriangleStrips );
			}
		}
	}
}
