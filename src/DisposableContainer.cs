/*
 * Collects disposable objects so they can be disposed together, skipping nulls and objects already
 * held. Dispose then empties the list, so the container can be refilled and reused.
 */
using Autodesk.AutoCAD.Customization;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Autodesk.AutoCAD.ADMigrator
{
    class DisposableContainer : IDisposable
    {
        private IList<IDisposable> m_objectList = new List<IDisposable>();

        internal void AddDisposableObject(IDisposable disposable)
        {
            if (disposable == null)
                return;

            // Contains uses the objects' own equality, so one object registered twice is disposed
            // only once.
            if (m_objectList.Contains(disposable))
                return;

            m_objectList.Add(disposable);
        }

        #region IDisposable Members

        public void Dispose()
        {
            foreach (IDisposable obj in m_objectList)
            {
                obj.Dispose();
            }
            // Clearing after the loop makes a second Dispose call do nothing instead of disposing
            // the same objects again.
            m_objectList.Clear();
        }
        #endregion
    }
}
