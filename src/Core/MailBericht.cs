/*
 * Carries the fields of one mail message as settable properties and has no behaviour of its own.
 * Text properties start as empty strings, except BerichtType and ExtraNaam, which start as null.
 * Both lists start empty, the plain Guid ids start as Guid.Empty, and PdfDocId and ExtraDocId are
 * nullable and start as null.
 */
using System;
using System.Collections.Generic;

namespace DORNEFEN.Core
{
    public class MailBericht
    {
        public MailBericht()
        {
        }

        public string Aan { get; set; } = "";

        public string Afzender { get; set; } = "";

        public string Cc { get; set; } = "";

        public string Bcc { get; set; } = "";

        public string Onderwerp { get; set; } = "";

        public string Bericht { get; set; } = "";
        public string BerichtHtml { get; set; } = "";

        public string Bestand { get; set; } = "";

        public List<string> ExtraBijlages { get; set; } = new List<string>();

        public List<Tuple<string, int, string>> ExtraBijlageTypes { get; set; } = new List<Tuple<string, int, string>>();

        public string Nummer { get; set; } = "";

        public int BestandType { get; set; } = 0;

        public bool LeesBevestiging { get; set; }

        /// <summary>
        /// new Guid() is Guid.Empty, so an id that was never set compares equal to Guid.Empty
        /// rather than being absent.
        /// </summary>
        public Guid MailId { get; set; } = new Guid();
        public Guid BinaryDocId { get; set; } = new Guid();

        public Guid BestandID { get; set; } = new Guid();
        public Guid DocumentId { get; set; } = new Guid();
        public Guid DocumentTypeId { get; set; } = new Guid();

        public Guid RelatieId { get; set; } = new Guid();

        public bool AlleenOpslaanNietVerzenden { get; set; } = false;

        public string BerichtType { get; set; }

        public bool ToonActiviteitaanmaken { get; set; } = false;

        public Guid? PdfDocId { get; set; }

        public string Extra { get; set; } = "";

        public string ExportType { get; set; } = "";

        public Guid? ExtraDocId { get; set; } = null;

        public string ExtraNaam { get; set; }

    }

}
