<%@ Page Language="C#" Inherits="EasyUIDemo._Default" %>
<!DOCTYPE html>
<html>
<head>
    <title>Login</title>
    <link rel="stylesheet" href="node_modules/jquery-easyui/css/easyui.css" />
    <script src="node_modules/jquery-easyui/js/jquery.min.js"></script>
    <script src="node_modules/jquery-easyui/js/jquery.easyui.min.js"></script>
    <script>
        function login() {
            $.post('UserHandler.ashx', {
                action: 'Login',
                username: $('#username').textbox('getValue'),
                password: $('#password').passwordbox('getValue')
            }, function (data) {
                if (data.LoginType[0].TypeId == '0') {
                    $.messager.alert('Login', 'The user name or password is wrong.', 'error');
                } else {
                    location.href = 'Index.aspx';
                }
            }, 'json');
        }
    </script>
</head>
<body>
    <form id="form1" runat="server" onsubmit="login(); return false;">
        <div class="easyui-panel" title="Login" style="width:300px;padding:20px">
            <p><input id="username" class="easyui-textbox" data-options="label:'User name:'" style="width:100%" /></p>
            <p><input id="password" class="easyui-passwordbox" data-options="label:'Password:'" style="width:100%" /></p>
            <a href="javascript:void(0)" class="easyui-linkbutton" onclick="login()">Login</a>
        </div>
    </form>
</body>
</html>
