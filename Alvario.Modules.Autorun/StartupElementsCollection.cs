/*
 * Holds grouped autorun entries for display and keeps a three-state "select for delete" flag in
 * step with them. Selection flows down from the collection to each group and on to its elements,
 * while InvalidateIsSelectedForDelete recomputes the state upward from elements to group to
 * collection. Groups reach their collection through ParentElementsCollection, which AddElement
 * sets, so a group must be added that way before its selection is changed. Each group shows the
 * file path, icon, manufacturer and name of its first element.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Alvario.Modules.Autorun
{
    public class StartupElementsCollection:ObservableCollection<StartupGroupedElement>
    {
        /// <summary>
        /// Null means only some groups are selected.
        /// </summary>
        private bool? isSelectedForDelete;

        public StartupElementsCollection()
        {
            this.isSelectedForDelete = false;
        }

        public bool? IsSelectedForDelete
        {
            get { return this.isSelectedForDelete; }
            set
            {
                this.isSelectedForDelete = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelectedForDelete)));

                // Assigning null counts as deselecting every group.
                var isSelected = value.HasValue && value.Value;

                foreach(var item in this.Items)
                {
                    item.SetIsSelectedforDelete(isSelected);
                }

                // The flag is then recomputed from the groups, so setting true on an empty
                // collection ends as false.
                this.InvalidateIsSelectedForDelete();
            }
        }

        /// <summary>
        /// No group selected gives false, all selected gives true, and anything in between gives
        /// null; e.g. 2 of 5 selected gives null.
        /// </summary>
        public void InvalidateIsSelectedForDelete()
        {
            var countSelected = this.Items.Count(item => item.IsSelectedForDelete);
            if(countSelected == 0)
            {
                this.isSelectedForDelete = false;
            }
            else if(countSelected < this.Items.Count)
            {
                this.isSelectedForDelete = null;
            }
            else
            {
                this.isSelectedForDelete = true;
            }
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.IsSelectedForDelete)));
        }

        public void AddElement(StartupGroupedElement element)
        {
            this.Add(element);
            // The group's IsSelectedForDelete setter and InvalidateIsSelectedForDelete call into
            // this back-reference.
            element.ParentElementsCollection = this;
            this.InvalidateIsSelectedForDelete();
        }

        public void RemoveElement(StartupGroupedElement element)
        {
            this.Remove(element);
            this.InvalidateIsSelectedForDelete();
        }

        public void ClearCollection()
        {
            this.Clear();
            // Going through the property rather than the field raises the change notification for
            // the now empty collection.
            this.IsSelectedForDelete = false;
        }
    }

    //  Объедененное стартап-приложение
    /// <summary>
    /// Класс для объединения элементов с одинаковой записью (записа реестра или запись в каталоге и пр).
    /// Фактические елементы хранятся в свойстве Elements
    /// </summary>
    public class StartupGroupedElement:INotifyPropertyChanged
    {
        private bool isSelectedForDelete;

        public bool ChangingEnabled { get; set; } = true;

        public StartupGroupedElement()
        {
            // Subscribing here makes every add or remove raise change notifications for the
            // derived properties below.
            this.Elements = new Common.ObservableList<Alvario.Modules.Autorun.StartupElements.BaseStartupElement>();
            this.Elements.CollectionChanged += Elements_CollectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Common.ObservableList<Alvario.Modules.Autorun.StartupElements.BaseStartupElement> Elements { get; set; }

        public string FilePath
        {
            get
            {
                if(this.Elements.Count > 0)
                    return this.Elements[0].TargetExecutableFullPath;
                return string.Empty;
            }
        }

        public System.Drawing.Icon Icon
        {
            get
            {
                if(this.Elements.Count > 0)
                    return this.Elements[0].Icon;
                return null;
            }
        }

        /// <summary>
        /// True when at least one element is enabled; an empty group counts as disabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                bool result = false;
                foreach(var item in this.Elements)
                {
                    result = result || item.IsEnable;
                }
                return result;
            }
        }

        public string Manufacturer
        {
            get
            {
                if(this.Elements.Count > 0)
                    return this.Elements[0].Manufacturer;
                return string.Empty;
            }
        }

        public string Value
        {
            get
            {
                if(this.Elements.Count > 0)
                    return this.Elements[0].FileName;
                return string.Empty;
            }
        }

        /// <summary>
        /// Pushes the value to every element and then refreshes the parent collection, so
        /// ParentElementsCollection must not be null.
        /// </summary>
        public bool IsSelectedForDelete
        {
            get => this.isSelectedForDelete;
            set
            {
                this.SetIsSelectedforDelete(value);
                this.ParentElementsCollection.InvalidateIsSelectedForDelete();
            }
        }

        public StartupElementsCollection ParentElementsCollection { get; set; }

        /// <summary>
        /// Elements_CollectionChanged reacts only to adds and removes, so a change in an element's
        /// enabled state has to be reported through this call.
        /// </summary>
        public void SignalIsEnabledChanged()
        {
            this.SignalPropertyChanged(nameof(IsEnabled));
        }

        /// <summary>
        /// Sets the state downward without asking the parent to recompute; the collection's setter
        /// recomputes once after its loop.
        /// </summary>
        public void SetIsSelectedforDelete(bool value)
        {
            this.isSelectedForDelete = value;
            this.SignalPropertyChanged(nameof(IsSelectedForDelete));
            
            foreach(var element in Elements)
            {
                element.SetIsSelectedForDelete(value);
            }
        }

        public void InvalidateIsSelectedForDelete()
        {
            // True only when every element is selected; All returns true for an empty list. The
            // result then bubbles up to the parent collection.
            this.isSelectedForDelete = Elements.All(item => item.IsSelectedForDelete);
            this.SignalPropertyChanged(nameof(IsSelectedForDelete));
            this.ParentElementsCollection.InvalidateIsSelectedForDelete();
        }


        private void Elements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.SignalPropertyChanged(nameof(FilePath));
            this.SignalPropertyChanged(nameof(Icon));
            this.SignalPropertyChanged(nameof(Manufacturer));
            this.SignalPropertyChanged(nameof(Value));
            this.SignalPropertyChanged(nameof(IsEnabled));
        }

        private void SignalPropertyChanged(string property)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }

}
