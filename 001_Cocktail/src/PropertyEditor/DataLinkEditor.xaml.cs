/*
 * Editor for a DataLink-typed Property that switches between no link, a direct value and a mapped
 * link. On each DataContext change it unhooks its handlers from the previous Property and gives
 * the DesignValue sub-property the outer metadata and an editor template. It also keeps the
 * Property's ExtendedDataTemplateEnabled in step with the LinkType sub-property. A handler on the
 * Property itself waits for its next value change, hooks the LinkType sub-property if one exists
 * and then removes itself. The menu handlers only write LinkType, and the change handler does the
 * refresh.
 */
using System.Windows.Controls;
using Cocktail.Model;
using Velmetix.Controls;
using Velmetix.Core;

namespace Cocktail.View
{
    /// <summary>
    /// DataLinkEditor.xaml の相互作用ロジック
    /// </summary>
    public partial class DataLinkEditor : UserControl
    {
        public DataLinkEditor()
        {
            InitializeComponent();
        }

        private void DataLinkEditor_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old Property stops it from driving this editor once the control
            // is bound to another one.
            if (e.OldValue is Property oldProperty)
            {
                if (oldProperty[DataLink.nameOf.LinkType] != null)
                {
                    oldProperty[DataLink.nameOf.LinkType].ValueChanged -= DataLinkEditor_ValueChanged;
                }
                oldProperty.ValueChanged -= LinkDataProperty_ValueChanged;
            }


            if (e.NewValue is Property newProperty)
            {
                // The design value in the property's inner editor, set up as ValueMapEditor.CreateModelView sets up a map entry's value
                if (newProperty.Metadata is DataLinkPropertyAttribute linkAttribute && newProperty[DataLink.nameOf.DesignValue] is Property designValue)
                {
                    designValue.SetMetadata(linkAttribute);
                    // The template is looked up by the attribute's InnerEditor resource key; when
                    // no resource is found or it is not a DataTemplate, both the editor and the
                    // design value get null.
                    DesignValueEditor.ContentTemplate = designValue.DataTemplate = System.Windows.Application.Current.TryFindResource(linkAttribute.InnerEditor) as System.Windows.DataTemplate;
                }

                // 別プロパティでリンク種別と Editor の状態を同期しているため、リンク種別の変更時にコントロール状態を更新するためイベントを登録
                if (newProperty[DataLink.nameOf.LinkType] != null)
                {
                    // The current link type is applied at once, because ValueChanged reports only
                    // later changes.
                    if (newProperty[DataLink.nameOf.LinkType].Value is LinkType linkType)
                        RefreshByLinkType(linkType);

                    newProperty[DataLink.nameOf.LinkType].ValueChanged += DataLinkEditor_ValueChanged;
                }

                // プロパティがキャッシュされている可能性があるので、リンク種別が None に戻った時にイベントの登録解除と
                // 新規リンク種別プロパティへのイベント登録を行うためにプロパティの変更イベントを登録
                newProperty.ValueChanged += LinkDataProperty_ValueChanged;
            }
        }


        /// <summary>
        /// 「DataLink」型のプロパティの変更イベントハンドラ
        /// リンク種別が None に戻った時に新規リンク種別プロパティへのイベント登録を行うため
        /// </summary>
        private void LinkDataProperty_ValueChanged(object? sender, ValueChangedEventArgs e)
        {
            if (DataContext is Property property && property[DataLink.nameOf.LinkType] != null)
            {
                property[DataLink.nameOf.LinkType].ValueChanged += DataLinkEditor_ValueChanged;
                property.ValueChanged -= LinkDataProperty_ValueChanged;
            }
        }

        /// <summary>
        /// リンク種別プロパティの変更イベントハンドラ
        /// </summary>
        private void DataLinkEditor_ValueChanged(object? sender, ValueChangedEventArgs e)
        {
            // Values that are not a LinkType, null included, are ignored and leave the current
            // state.
            if (e.NewValue is LinkType value)
                RefreshByLinkType(value);
        }


        /// <summary> リンク種別プロパティの値に応じて、状態を同期 </summary>
        private void RefreshByLinkType(LinkType linkType)
        {
            if (DataContext is Property property)
            {
                if (property.Metadata is DataLinkPropertyAttribute attribute)
                {
                    // A non-empty InnerExtendedEditor keeps the extended template enabled for
                    // every link type, None included.
                    if (!string.IsNullOrEmpty(attribute.InnerExtendedEditor))
                    {
                        property.ExtendedDataTemplateEnabled = true;
                        return;
                    }
                }

                // Without an extended editor name, only Direct and Mapped enable it: LinkType.None
                // gives false, while Direct gives true.
                property.ExtendedDataTemplateEnabled = linkType == LinkType.Direct || linkType == LinkType.Mapped;
            }
        }


        /// <summary> リンク種別解除メニュー押下時の処理 </summary>
        private void None_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is Property property)
                property[DataLink.nameOf.LinkType].Value = LinkType.None;
        }

        /// <summary> 直接設定メニュー押下時の処理 </summary>
        private void Direct_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is Property property)
            {
                property[DataLink.nameOf.LinkType].Value = LinkType.Direct;
                // Direct and Mapped also set IsExpanded, which None_Checked leaves as it is.
                property.IsExpanded = true;
            }
        }

        /// <summary> データリンクメニュー押下時の処理 </summary>
        private void Mapped_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is Property property)
            {
                property[DataLink.nameOf.LinkType].Value = LinkType.Mapped;
                property.IsExpanded = true;
            }
        }
    }
}
