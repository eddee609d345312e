/*
 * Groups a list of reviews of type T with the patients and reviewer users that go with them. The
 * constructor starts each list empty, so callers can add items without a null check.
 */
using System.Collections.Generic;

namespace CalraLix
{
    public class AURDataSet<T>
    {
        public AURDataSet()
        {
            AURs = new List<T>();
            Patients = new List<Patient>();
            Reviewers = new List<User>();
        }

        public int ID { get; set; }

        public List<T> AURs { get; set; }

        public List<Patient> Patients { get; set; }

        public List<User> Reviewers { get; set; }
    }
}
