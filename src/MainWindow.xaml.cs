/*
 * The main window holds one panel, WorkingArea, into which screens are swapped or stacked as
 * popups. The constructor shows a splash window while it creates the shared context, makes sure
 * the database exists and loads every table. It then registers itself in Globals. Each menu click
 * saves pending changes and reloads all lists before opening the chosen screen, and closing the
 * window saves once more.
 */
using System;
using System.Linq;
using System.Windows;

namespace Doctor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shows a new splash window and returns; nothing here closes it.
        /// </summary>
        public void run_startupScreen()
        {
            StartUpScreen __StartupScreen = new StartUpScreen();
            __StartupScreen.Show();
        }

        public MainWindow()
        {
            Doctor.StartUpScreen StartupScreen = new StartUpScreen();
            try
            {
                StartupScreen.Show();
                Globals.DB = new Context();
                // EnsureCreated creates the database and schema only when the database does not
                // exist; it applies no migrations.
                Globals.DB.Database.EnsureCreated();
                Globals.Load_Patients();
               
                StartupScreen.Close();
                this.InitializeComponent();
                Doctor.Globals.__Main_Window = this;
                
            }
            catch(Exception E)
            {
                // On failure the splash is closed and the error shown. InitializeComponent and the
                // Globals.__Main_Window assignment may not have run by then.
                MessageBox.Show(E.Message);
                if (E.InnerException != null)
                    MessageBox.Show(E.InnerException.Message);
                StartupScreen.Close();
            }
        }




        /// <summary>
        /// Adds 500000 generated patients, each with one appointment dated today whose Height is
        /// its index. SaveChanges after each Add writes them one at a time.
        /// </summary>
        public void adding_One_Million_Record()
        {

            for (int i = 0; i < 500000; i++)
            {
                Doctor.BussinessModel.Patient __Patient = new BussinessModel.Patient
                {
                    Name = "Name" + i.ToString()
                };
                __Patient.Appointments.Add(new Doctor.BussinessModel.Appointment { AppointmentDate = DateTime.Today, Height = i, NextAppointment = DateTime.Today });
                Globals.DB.Patients.Add(__Patient);
                Globals.DB.SaveChanges();
                Console.WriteLine(i);
            }
        }

        /// <summary>
        /// Clears every child, popups included, before adding, so only one screen is shown at a
        /// time.
        /// </summary>
        public void add_Screen(System.Windows.Controls.UserControl Screen)
        {
            WorkingArea.Children.Clear();
            WorkingArea.Children.Add(Screen);
        }
        /// <summary>
        /// Stacks the control over the current screen without clearing it; remove_popup_screen
        /// takes it off again.
        /// </summary>
        public void add_popup_screen(System.Windows.Controls.UserControl Screen)
        {
            WorkingArea.Children.Add(Screen);
        }
        public void remove_popup_screen(System.Windows.Controls.UserControl Screen)
        {
            WorkingArea.Children.Remove(Screen);
        }
        private void Save()
        {
            Globals.DB.SaveChanges();
        }
        private void NavigateScreen(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Saving first lets the reload, which queries the database, include entities added
            // since the last save.
            this.Save();
            Globals.Load_Patients();
            // The sender must be a UserControl. A name that matches no case leaves the current
            // screen as it is.
            switch ((sender as System.Windows.Controls.UserControl).Name)
            {
                case "NewPatient":
                    this.add_Screen(new Interface.InputPatient());
                    break;
                case "ExistingPatient":                  
                    Globals.Load_Existing_Patients();
                    try
                    {
                        // First throws when there are no patients; the message is shown and an
                        // empty form opens instead.
                        this.add_Screen(new Interface.InputPatient(Globals.Current_Patients.First()));
                    }
                    catch(Exception E)
                    {
                        MessageBox.Show(E.Message);
                        this.add_Screen(new Interface.InputPatient());
                    }
                    break;
                case "TodayRecord":
                    Globals.Load_Today_Patients();
                    try
                    {
                        this.add_Screen(new Interface.InputPatient(Globals.Current_Patients.First()));
                    }
                    catch (Exception)
                    {
                        // An empty form opens with no message when nobody has an appointment
                        // today.
                        this.add_Screen(new Interface.InputPatient());
                    }
                    break;
                case "NextAppointment":
                    this.add_popup_screen(new Controls.Calender());
                    break;
                case "Statstics":
                    this.add_Screen(new Interface.statstics());
                    break;

            }
        }
        private void Load_Today_Patients()
        {

        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // e.Cancel is not set, so the window still closes after a failed save.
            try { this.Save(); }
            catch(Exception E)
            {
                MessageBox.Show("It Doesn't Save the changes, please try again.");
                Console.WriteLine(E.Message);
            }
        }
    }
}
