using System;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.Renderer.RendererDomain
{
    /// <summary>
    /// A content while it is dragged to other positions; its renderer draws it at the mouse.
    /// </summary>
    [Serializable]
    public class MovableContent : ModelBase
    {
        private readonly Content _content;

        public MovableContent(Content content)
        {
            _content = content;
        }

        public Content Content
        {
            get { return _content; }
        }
    }
}
