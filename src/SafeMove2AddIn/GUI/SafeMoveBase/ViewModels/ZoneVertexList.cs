/*
 * List of zone vertices that keeps each vertex's VertexNumber equal to its 1-based position. Add
 * numbers only the new item; Insert and RemoveAt renumber every vertex.
 */
using System.Collections;
using System.Collections.Generic;
using SafeMoveCommon.Collections;
using SafeMoveCommon.UndoRedo;
using ABB.Robotics.Math;

namespace SafeMove2AddIn.GUI.SafeMoveBase.ViewModels {
	class ZoneVertexList : UndoableNotificationList<ZoneVertex> {
		public ZoneVertexList(IUndoableObject undoRedoParent, int maxVertices) : base(undoRedoParent, maxVertices) {
		}
		public ZoneVertexList(IUndoableObject undoRedoParent, IEnumerable<ZoneVertex> elements, int maxVertices) : base(undoRedoParent, elements, maxVertices) {
		}

		/// <summary>
		/// Numbered after the add, so the third vertex gets Count = 3.
		/// </summary>
		public override void Add(ZoneVertex item) {
			base.Add(item);
			item.VertexNumber = Count;
		}

		public override void Insert(int index, ZoneVertex item) {
			base.Insert(index, item);
			UpdateVertexNumbering();
		}
		
		public override void RemoveAt(int index) {
			base.RemoveAt(index);
			UpdateVertexNumbering();
		}

		/// <summary>
		/// Renumbers from 1 in list order; needed after an insert or a removal shifts later
		/// vertices.
		/// </summary>
		private void UpdateVertexNumbering() {
			for(int i = 0; i < this.list.Count; i++) {
				this.list[i].VertexNumber = i + 1;
			}
		}
	}
}
