/*
 * Popup for attaching investigations to one appointment. The constructor clears every global
 * investigation's Selected flag and lists them all, the search box refilters that list by name
 * prefix, and ticking a checkbox records the item in Selected_Invest. Close turns the still-ticked
 * items into Appointment_Investigation links, saves through Globals.DB and removes the popup from
 * the main window.
 */
using System.Collections.ObjectModel;
using Doctor.BussinessModel;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System;

namespace Doctor.Interface
{
    /// <summary>
    /// Interaction logic for Investigation.xaml
    /// </summary>
    public partial class Investigation : UserControl
    {
        public BussinessModel.Appointment __Appointment;
        /// <summary>
        /// Bound to the list view. Search clears and refills it in place, so the binding sees the
        /// changes.
        /// </summary>
        public ObservableCollection<BussinessModel.Investigation> Searched_Invest=new ObservableCollection<BussinessModel.Investigation>();

        public ObservableCollection<BussinessModel.Investigation> Selected_Invest = new ObservableCollection<BussinessModel.Investigation>();

        public Investigation(BussinessModel.Appointment __Appointment)
        {
            InitializeComponent();
            foreach (var Invest in Globals.Investigations)
            {
                Invest.Selected = false;
                Searched_Invest.Add(Invest);
            }
            this.__Appointment = __Appointment;
            InvestigationListView.ItemsSource = Searched_Invest;

        }

        public void Close(object sender, RoutedEventArgs e)
        {
            IEnumerable<BussinessModel.Investigation> Investigation_Selected = Selected_Invest.Where(x=>x.Selected==true).Distinct().ToList<BussinessModel.Investigation>();
            
            
            
            foreach (BussinessModel.Investigation Invest in Investigation_Selected)
            {
               
                // A link is made only when the investigation has none for this appointment's ID,
                // so reopening the popup and ticking an already-linked item adds nothing.
                if (Invest.Appointment_Investigations.Where(x=>x.AppointmentID== __Appointment.AppointmentID).Count()<=0)
                {
                    Appointment_Investigation Link = new Appointment_Investigation {Appointment=__Appointment,Investigation=Invest };
                    // The link is added to both navigation collections so each side sees it before
                    // SaveChanges persists it.
                    __Appointment.Investigations.Add(Link);
                    Invest.Appointment_Investigations.Add(Link);
                }
                
            }

            Globals.DB.SaveChanges();
           
            Globals.__Main_Window.remove_popup_screen(this);
        }

        public void Search_Investigation(object sender, TextChangedEventArgs e)
        {
            Search((sender as TextBox).Text);
        }
        private void Search(string InvestName)
        {
            Searched_Invest.Clear();
            // StartsWith is case-sensitive, and an empty search text matches every name, which
            // restores the full list.
            IEnumerable<BussinessModel.Investigation> searched_Investigation =
                Globals.Investigations.Where(x=>
                x.InvestigationName.StartsWith(InvestName)                
                );



            foreach (BussinessModel.Investigation Invest in searched_Investigation)
            {
    
                Searched_Invest.Add(Invest);
            }
        }

        public void Add_Investigation(object sender, RoutedEventArgs e)
        {
            if (InvestigationName.Text!="")
            {

                // The duplicate check ignores case, so "CBC" is refused when "cbc" already exists.
                if (Globals.Investigations.Where(x=>x.InvestigationName.ToLower()==InvestigationName.Text.ToLower()).Count()<=0)
                {

                    Doctor.BussinessModel.Investigation newInvest = new Doctor.BussinessModel.Investigation { InvestigationName = InvestigationName.Text, Selected = true };

                    Globals.Investigations.Add(newInvest);
                    // Searching by the new name narrows the list to it, so it appears without
                    // retyping.
                    Search(newInvest.InvestigationName);

                }

               

            }
        }

        private void InvestigationListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        /// <summary>
        /// Runs on every check, so the same item can be added more than once; Close filters by
        /// Selected and takes each item once.
        /// </summary>
        private void Selecting(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            Doctor.BussinessModel.Investigation Selected_investigation = checkbox.DataContext as Doctor.BussinessModel.Investigation;
            Selected_Invest.Add(Selected_investigation);

        }
    }
}
