using System.Collections.Generic;

namespace TallaTec.Support
{
    /// <summary>
    /// Stands for one or more models at once: it observes the models it is given and raises their
    /// events as its own, so that views can keep their subscriptions while the models behind it change.
    /// </summary>
    public abstract class ObservableProxy<T> where T : class
    {
        private readonly List<T> _models = new List<T>();

        public void SetModel(T model, bool notifyUpdate = true)
        {
            Reset();
            AddModel(model, notifyUpdate);
        }

        public void AddModel(T model, bool notifyUpdate = true)
        {
            lock (_models)
            {
                if (model == null || _models.Contains(model))
                {
                    return;
                }
                _models.Add(model);
            }

            ObserveModel(model);
            if (notifyUpdate)
            {
                NotifyUpdate();
            }
        }

        public void DeleteModel(T model)
        {
            lock (_models)
            {
                if (!_models.Remove(model))
                {
                    return;
                }
            }

            UnobserveModel(model);
            NotifyUpdate();
        }

        public void Reset()
        {
            List<T> models;
            lock (_models)
            {
                models = new List<T>(_models);
                _models.Clear();
            }

            foreach (var model in models)
            {
                UnobserveModel(model);
            }
        }

        protected abstract void ObserveModel(T model);

        protected abstract void UnobserveModel(T model);

        public abstract void NotifyUpdate();
    }
}
