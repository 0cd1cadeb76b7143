/*
 * Pairs a list of layout ids with the exporter used for them. Setting ExporterType to a different
 * value replaces Exporter with a new instance from ExporterFactory and raises a change
 * notification.
 */
using System;
using System.Windows.Ink;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

using Velmetix.Core;

namespace Cocktail.Model.Export
{
    /// <summary>
    /// Defines how a set of layouts are exported.
    /// </summary>
    [Serializable]
    public class LayoutExporterMap : ModelBase
    {
        private ExporterType m_exporterType;

        public LayoutExporterMap() { }

        [Property( "" )]
        public ObservableCollection<string> LayoutIds { get; set; }

        [EnumProperty( "Exporter Type", typeof( ExporterType ) )]
        public ExporterType ExporterType
        {
            get { return this.m_exporterType; }
            set
            {
                // Assigning the current type does nothing, so assigning the default type value
                // never creates an Exporter. Exporter stays null until a different type is set or
                // Exporter is assigned directly.
                if( this.m_exporterType != value )
                {
                    this.m_exporterType = value;
                    // The new exporter is built from the type alone, so the previous exporter's
                    // settings are not carried over.
                    this.Exporter = ExporterFactory.CreateExporter( this.m_exporterType );
                    this.OnPropertyChanged( AF("CqbmaHXjKUKrVdYaVquk3w==") );
                }
            }
        }

        [Property( "" )]
        public Exporter Exporter { get; set; }
    }
}
