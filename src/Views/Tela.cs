using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GRBase.Utils;

namespace QuateVel.Views
{
    /// <summary>
    /// Builds forms in code: label and field pairs in a TableLayoutPanel, grids with declared
    /// columns, the button bar and bindings to the model.
    /// </summary>
    internal static class Tela
    {
        public static TableLayoutPanel Painel(int pares)
        {
            var painel = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = pares * 2, Padding = new Padding(6) };

            for (int i = 0; i < pares; i++)
            {
                painel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                painel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / pares));
            }

            return painel;
        }

        /// <summary>
        /// Adds the label and the field, which spans "pares" pairs. The label goes in the field's
        /// Tag so that Visivel hides both.
        /// </summary>
        public static T Campo<T>(this TableLayoutPanel painel, string rotulo, T campo, int pares = 1) where T : Control
        {
            var label = new Label { Text = rotulo, AutoSize = true, Anchor = AnchorStyles.Left };
            campo.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            campo.Tag = label;
            painel.Controls.Add(label);
            painel.Controls.Add(campo);
            painel.SetColumnSpan(campo, pares * 2 - 1);
            return campo;
        }

        public static void Visivel(this Control campo, bool visivel)
        {
            campo.Visible = visivel;
            ((Control)campo.Tag).Visible = visivel;
        }

        public static void Lista(this ComboBox combo, object fonte, string texto, string valor)
        {
            combo.DisplayMember = texto;
            combo.ValueMember = valor;
            combo.DataSource = fonte;
        }

        /// <summary>
        /// Binds the control's property to the model member. A member without a setter is
        /// read-only. Text reaches the model when the field is left, check marks at once, and for
        /// combos only the user's choice, not the selection a reloaded list makes. Amounts show two
        /// decimals and dates dd/MM/yyyy.
        /// </summary>
        public static void Liga(this Control controle, object modelo, string membro, string propriedade = "Text")
        {
            var info = modelo.GetType().GetProperty(membro);
            var tipo = Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType;
            var somenteLeitura = info.GetSetMethod() == null;
            var modo = somenteLeitura || controle is ComboBox ? DataSourceUpdateMode.Never
                : controle is TextBox ? DataSourceUpdateMode.OnValidation : DataSourceUpdateMode.OnPropertyChanged;
            var formato = tipo == typeof(decimal) ? "N2" : tipo == typeof(DateTime) ? "dd/MM/yyyy" : null;

            var ligacao = controle.DataBindings.Add(propriedade, modelo, membro, true, modo, controle is TextBox ? string.Empty : null, formato);

            // Mono's binding parses amounts in the invariant culture; they are shown in the current one
            if (tipo == typeof(decimal))
            {
                ligacao.Parse += (s, e) => e.Value = e.Value is string valor && valor.Length > 0 ? decimal.Parse(valor, NumberStyles.Number) : e.Value;
            }

            // The binding swallows what the model refuses, keeping the focus in the field: the user
            // sees why, unless the dialog is being cancelled
            ligacao.BindingComplete += (s, e) =>
            {
                if (e.Exception != null && controle.FindForm()?.DialogResult != DialogResult.Cancel)
                {
                    new ViewServices().ShowError(e.Exception.GetBaseException());
                }
            };

            // Mono's Windows Forms doesn't reread the binding when the model reports a change
            if (modelo is INotifyPropertyChanged notificador)
            {
                notificador.PropertyChanged += (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == membro)
                    {
                        ligacao.ReadValue();
                    }
                };
            }

            if (!somenteLeitura && controle is ComboBox combo)
            {
                combo.SelectionChangeCommitted += (s, e) => ligacao.WriteValue();
            }

            if (somenteLeitura && controle is TextBox texto)
            {
                texto.ReadOnly = true;
            }
        }

        public static DataGridView Grade()
        {
            return new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                ReadOnly = true,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
        }

        public static DataGridViewColumn Coluna(this DataGridView grade, string propriedade, string titulo, string formato = null, DataGridViewColumn coluna = null)
        {
            coluna = coluna ?? new DataGridViewTextBoxColumn();
            coluna.Name = propriedade;
            coluna.DataPropertyName = propriedade;
            coluna.HeaderText = titulo;
            coluna.DefaultCellStyle.Format = formato;
            grade.Columns.Add(coluna);
            return coluna;
        }

        public static Button Botao(string texto, Action acao)
        {
            var botao = new Button { Text = texto, AutoSize = true };
            botao.Click += (s, e) => acao();
            return botao;
        }

        public static Button Botao(string texto, DialogResult resultado)
        {
            return new Button { Text = texto, AutoSize = true, DialogResult = resultado, CausesValidation = resultado != DialogResult.Cancel };
        }

        /// <summary>
        /// Sets the form's title and size and puts the buttons in a right-aligned bar at the bottom.
        /// Content comes in docking order: first whatever fills the remaining space.
        /// </summary>
        public static void Monta(this Form form, string titulo, int largura, int altura, Control[] botoes, params Control[] conteudo)
        {
            // Each button decides whether the field being left is validated: Mono also asks the bar
            var barra = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6), CausesValidation = false };
            barra.Controls.AddRange(Enumerable.Reverse(botoes).ToArray());

            form.Text = titulo;
            form.ClientSize = new Size(largura, altura);
            form.StartPosition = FormStartPosition.CenterParent;
            form.Controls.AddRange(conteudo);
            form.Controls.Add(barra);
            // Mono validates every field before closing: a cancelled dialog closes whatever they hold
            form.FormClosing += (s, e) => e.Cancel &= form.DialogResult != DialogResult.Cancel;
        }
    }
}
