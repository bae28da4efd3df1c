/*
 * Holds editable copies of clay objects along with the edge indices to crease on each, and exposes
 * Valance and Level as notifying properties shared by the panel and the command. Compute applies
 * both values to the stored edges of every copy, rebuilds its meshes and redraws the active
 * document.
 */
using System;
using System.Collections.Generic;
using ClayKernel;
using Clay4Rhino.DocObjects;
using ClayKernel.Geometry;
using Gumballs;
using Rhino;
using Rhino.DocObjects;

namespace Clay4Rhino.Commands
{
	public sealed class VerticesWeightsViewModel : ClayBaseViewModel
	{
		private readonly List<int>[] _indexForObjectEdges;
		
		internal VerticesWeightsViewModel(List<ClayObjectBase> clayObjects, List<List<int>> indexForObjectEdges)
		{
			_indexForObjectEdges = new List<int>[indexForObjectEdges.Count];
			
			ClayObjects = new List<ClayObjectBase>(clayObjects.Count);
			// The loop runs over the edge lists and reads clayObjects[i], so the two lists must be
			// parallel. Each copy gets a new Clay built from the original's, plus the original's
			// view mode, smooth level and symmetry, and its edges are marked as selected.
			for (var i = 0; i < indexForObjectEdges.Count; i++)
			{
				var clayObject = clayObjects[i];
				var edgesIndexs = indexForObjectEdges[i];
				
				_indexForObjectEdges[i] = edgesIndexs;
				
				//创建新的Clayoo--------------------------------------------------
				var clayooCopy = ClayMeshBuilder.CreateClayObject(new ClayKernel.Geometry.Clay(clayObject.GetClay()), clayObject.ViewMode, clayObject.SmoothLevel, clayObject.GetSymmetryInfo());
				//让Copy的也设置为高亮的边
				clayooCopy.SetSelectedIndices(edgesIndexs, true);
				ClayObjects.Add(clayooCopy);
				//------------------------------------------------------------------
			}
			
			PropertyChanged += PropertyChangedBase;
			
			EnableDisplay(true);
		}
		
		//如果设置了，就触发PopertyChanged函数
		public int Valance
		{
			get => _valance;
			set
			{
				_valance = value;
				RaisePropertyChangedEvent(nameof(Valance));
			}
		}

		public int Level 
		{
			get => _level;
			set
			{
				_level = value;
				RaisePropertyChangedEvent(nameof(Level));
			}
		}

		protected override void Compute()
		{
			for (var i = 0; i < ClayObjects.Count; i++)
			{
				var clayObject = ClayObjects[i];

				//Vertices
				clayObject.PrimitiveClay.SetEdgeCreases(_indexForObjectEdges[i], _level, _valance, true);

				clayObject.RebuildMeshes(true);
			}

			RhinoDoc.ActiveDoc.Views.Redraw();
		}

		// ******************************************************************
		private int _valance;
		private int _level;

		// ******************************************************************
	}
}
