/*
 * Records one device error with a title, details, optional exception and number.
 */
using System;

namespace QuabeTro.Models
{
    public class BelteMexError
    {
        public Guid ID { get; set; }
        public DateTime CreationDate { get; set; }
        public Exception Exception { get; set; }
        public string Number { get; set; }
        public string Title { get; set; }
        public string Info { get; set; }


        /// <summary>
        /// Leaves ID as Guid.Empty and CreationDate at its default.
        /// </summary>
        public BelteMexError()
        {

        }

        /// <summary>
        /// Stamps the current local time and a fresh ID.
        /// </summary>
        public BelteMexError(string title, string info)
        {
            this.Title = title;
            this.Info = info;
            this.CreationDate = DateTime.Now;
            this.ID = Guid.NewGuid();
        }

    }
}
