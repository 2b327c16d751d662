/*
 * Fills the abstract hooks of SafeFunctionEditActionBase with delegates supplied to the
 * constructor. A caller can then build an edit action for one child view model type and its
 * container type without writing a subclass. The list of compatible data model types goes straight
 * to the base class, which uses it to decide what may be pasted.
 */
using System;
using System.Collections.Generic;
using SafeMove2AddIn.Properties;
using SafeMove2AddIn.GUI.SafeMoveBase.ViewModels;
using SafeMove2AddIn.GUI.Translation;

namespace SafeMove2AddIn.GUI
{
	using SafeMoveCommon.Collections;
	using SafeMoveCommon.GUI;

	internal class SafeFunctionEditAction<TCollectionContainer, TChildViewModel> : SafeFunctionEditActionBase<TCollectionContainer, TChildViewModel>
		where TCollectionContainer : class
		where TChildViewModel : class
	{
		/// <summary>
		/// The delegates are stored exactly as given and none of them is checked for null. A null
		/// delegate therefore surfaces only when the base class calls that hook.
		/// </summary>
		private Func<TCollectionContainer, ILimitedCollection<TChildViewModel>> getCollection;
		private Func<TChildViewModel, TCollectionContainer> getCollectionContainer;
		private Func<TCollectionContainer, object, TChildViewModel> createViewModel;
		private Func<TChildViewModel, object> getDataModel;

		public SafeFunctionEditAction(IEnumerable<Type> compatibleDataModels,
			Func<TCollectionContainer, ILimitedCollection<TChildViewModel>> getCollection,
			Func<TChildViewModel, TCollectionContainer> getCollectionContainer,
			Func<TCollectionContainer, object, TChildViewModel> createViewModel,
			Func<TChildViewModel, object> getDataModel) : base(compatibleDataModels)
		{
			this.getCollection = getCollection;
			this.getCollectionContainer = getCollectionContainer;
			this.createViewModel = createViewModel;
			this.getDataModel = getDataModel;
		}

		protected override ILimitedCollection<TChildViewModel> GetCollection(TCollectionContainer collectionContainer)
		{
			return getCollection(collectionContainer);
		}

		protected override TCollectionContainer GetCollectionContainer(TChildViewModel child)
		{
			return getCollectionContainer(child);
		}

		/// <summary>
		/// The collection argument is dropped. The delegate receives only the target container and
		/// the data model being pasted, and must build a child for that container by itself.
		/// </summary>
		protected override TChildViewModel CreateViewModel(TCollectionContainer targetCollection, ILimitedCollection<TChildViewModel> collection, object dataModel)
		{
			return createViewModel(targetCollection, dataModel);
		}

		/// <summary>
		/// Whatever this delegate returns is the value Copy hands out for a child.
		/// </summary>
		protected override object GetDataModel(TChildViewModel child)
		{
			return getDataModel(child);
		}
	}
}
