/*
 * Wraps an enumerator so a caller can step back one item, read it again, and then resume where the
 * base enumerator stands without advancing it. MoveNext saves the base's current item before each
 * advance. MoveBack only sets a flag that makes Current return that saved item.
 */
namespace Ixbedor.Insight.Node.Services {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    internal class StepBackEnumerator<T> : IEnumerator<T> {
        public StepBackEnumerator(IEnumerator<T> baseIEnumerator) {
            this.BaseEnumerator = baseIEnumerator;
            this.HasPrevious = false;
        }

        private T Previous { get; set; }
        private Boolean HasPrevious { get; set; }
        private Boolean SteppedBack { get; set; }
        private Boolean BaseEnumeratorStarted { get; set; }
        private Boolean BaseEnumeratorFinished { get; set; }
        private IEnumerator<T> BaseEnumerator { get; set; }

        public T Current {
            get { return (this.HasPrevious && SteppedBack) ? this.Previous : this.BaseEnumerator.Current; }
        }

        /// <summary>
        /// Allowed once per forward step: a second call before MoveNext returns false.
        /// </summary>
        public Boolean MoveBack() {
            //Если есть предыдущий и "перескакивали еще не разу", то шагаем назад
            if (this.HasPrevious && this.SteppedBack == false) {
                this.SteppedBack = true;
                return true;
            }

            return false;
        }

        public Boolean MoveNext() {
            //Если это возврат из побочной ветки
            if (this.SteppedBack) {
                //Перескачили
                this.SteppedBack = false;
                // The base is not advanced, because it already stands on the following item; if it
                // had run out, the enumeration ends again.
                return !BaseEnumeratorFinished;
            } else {
                //Если это не первый заход в Базовый, то есть предыдущий
                if (BaseEnumeratorStarted) {
                    this.Previous = this.BaseEnumerator.Current;
                    this.HasPrevious = true;
                }
                else BaseEnumeratorStarted = true;

                //Перепрыгиваем
                Boolean r = this.BaseEnumerator.MoveNext();
                if (r==false) {
                    this.BaseEnumeratorFinished = true;
                }
                return r;
            }
        }

        /// <summary>
        /// Previous keeps its old value, but with HasPrevious false it stays hidden until MoveNext
        /// stores a new one.
        /// </summary>
        public void Reset() {
            this.BaseEnumerator.Reset();
            this.BaseEnumeratorStarted = false;
            this.BaseEnumeratorFinished = false;
            this.HasPrevious = false;
            this.SteppedBack = false;
        }

        /// <summary>
        /// Disposing the wrapper disposes the base enumerator too.
        /// </summary>
        public void Dispose() {
            this.BaseEnumerator.Dispose();
        }

        Object IEnumerator.Current {
            get { return this.Current; }
        }
    }
}
