/*
 * Raises OnChangeContent with the new content, which is null when cleared, after the base class
 * has handled the change.
 */
using System;
using System.Windows.Controls;

namespace Clay4Rhino.UI.CustomUserControls
{
    public class ClayContentControl : ContentControl
    {
        public EventHandler<object> OnChangeContent;

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            if (OnChangeContent != null)
            {
                OnChangeContent(this, newContent);
            }
        }
    }
}
