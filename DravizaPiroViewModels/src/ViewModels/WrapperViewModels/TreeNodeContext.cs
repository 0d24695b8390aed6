/*
 * Base type and factory for the objects that supply tree-node context menus. GetTreeNodeContext
 * picks a concrete context from the runtime type of a model object, ContextMenuViewModels returns
 * null unless a subclass overrides it, and GetIconImage builds the small Image controls those
 * menus use.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.ViewModels.ViewModels.WrapperViewModels
{
    public abstract class TreeNodeContext
    {
        #region Public Static Methods

        public static TreeNodeContext GetTreeNodeContext(ModelBase modelBase)
        {
            // Null input throws instead of returning null; null as a return value means the type
            // has no context.
            if (modelBase == null)
            {
                throw new NullReferenceException("The handed over modelBase object is null.");
            }

            // Most branches compare the exact type and match that class only, while the `is`
            // branches also match derived types. The first match wins, so the order decides which
            // context an object gets when more than one branch could apply.
            if(modelBase.GetType() == typeof(SampleArea))
            {
                return new SamplesTreeNodeContext(modelBase as SampleArea);
            }
            else if (modelBase.GetType() == typeof(ReactionArea))
            {
                return new ReactionsTreeNodeContext(modelBase as ReactionArea);
            }
            else if (modelBase.GetType() == typeof(ReactionDefinition))
            {
                return new ReactionDefinitionTreeNodeContext(modelBase as ReactionDefinition);
            }
            else if (modelBase is ReactionContent)
            {
                // Reaction content is given the same context type as a reaction area.
                return new ReactionsTreeNodeContext(modelBase as ReactionContent);
            }
            else if (modelBase.GetType() == typeof(SampleGroup))
            {
                return new SampleGroupTreeNodeContext(modelBase as SampleGroup);
            }
            else if (modelBase is TipPlate || modelBase is TipArea)
            {
                // Tip plates and tip areas get a context that does not depend on the instance.
                return new TipStateTreeNodeContext();
            }
            else if (modelBase is Mix)
            {
                return new MixTreeNodeContext(modelBase as Mix);
            }
            else if (modelBase is StandardDefinition)
            {
                return new StandardTreeNodeContext(modelBase as StandardDefinition);
            }
            else if (modelBase.GetType() == typeof(NormalizationDefinition))
            {
                return new NormalizationTreeNodeContext(modelBase as NormalizationDefinition);
            }
            else if (modelBase.GetType() == typeof(DilutionDefinition))
            {
                return new DilutionTreeNodeContext(modelBase as DilutionDefinition);
            }
            else if (modelBase.GetType() == typeof(Reagent))
            {
                return new ReagentTreeNodeContext(modelBase as Reagent);
            }
            else if (modelBase.GetType() == typeof(Diluent))
            {
                return new DiluentTreeNodeContext(modelBase as Diluent);
            }
            else if (modelBase.GetType() == typeof(Domain.FunctionalAreas.StorageArea))
            {
                return new StorageAreaTreeNodeContext(modelBase as Domain.FunctionalAreas.StorageArea);
            }
            else if (modelBase.GetType() == typeof(Domain.FunctionalAreas.StorageDefinition))
            {
                return new StorageDefinitionTreeNodeContext(modelBase as Domain.FunctionalAreas.StorageDefinition);
            }

            // Types not listed above get no context.
            return null;
        }

        #endregion Public Static Methods

        #region Public Properties

        public virtual ObservableCollection<TreeNodeContextMenuViewModel> ContextMenuViewModels
        {
            get
            {
                return null;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Decodes the image at the requested pixel size and wraps it in an Image of the same size.
        /// Any exception is swallowed and null is returned, so callers get null when the image
        /// fails to load.
        /// </summary>
        protected Image GetIconImage(Uri imageSource, int width, int height)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                image.DecodePixelWidth = width;
                image.DecodePixelHeight = height;
                image.BeginInit();
                image.UriSource = imageSource;
                image.EndInit();
                
                Image iconImage = new Image()
                  {
                      Source = image,
                      Width = width,
                      Height = height
                  };
                return iconImage;
            }
            catch (Exception)
            { }
            return null;
        }


        #endregion Protected Methods
    }
}
