/*
 * Implements IEnumerator by forwarding MoveNext, Reset and Current to the inherited RemoteInvoke
 * with an EWrapperParametersCollectionEnumerator_Method selector; the class holds no position of
 * its own.
 */
using System.Collections;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataBaseManager.DatabaseConnectionSettings.Wrappers
{
    internal class WrapperParametersCollectionEnumerator : WrappedObject, System.Collections.IEnumerator
    {
        public WrapperParametersCollectionEnumerator(int id, RemoteObjectsWrapper objectWrapper) : base(id, objectWrapper)
        {
        }
        public bool MoveNext()
        {
            return (bool)RemoteInvoke(new object[] { EWrapperParametersCollectionEnumerator_Method.MoveNext });
        }
        public void Reset()
        {
            RemoteInvoke(new object[] { EWrapperParametersCollectionEnumerator_Method.Reset });
        }

        /// <summary>
        /// Each read makes its own call; under the IEnumerator contract, read it only after
        /// MoveNext has returned true.
        /// </summary>
        public object Current
        {
            get { return RemoteInvoke(new object[] { EWrapperParametersCollectionEnumerator_Method.CurrentGet }); }
        }
    }
}
